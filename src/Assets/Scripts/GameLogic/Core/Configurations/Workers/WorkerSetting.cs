/*
 * Serialized asset of per-worker tuning: which jobs a worker may take, its speed and carry values,
 * and two animation sets.
 */
using UnityEngine;

public class WorkerSetting : ScriptableObjectGUID {
    public bool MainWorker;
    public float DeathTime;
    public float MovementSpeed;
    public bool CanPerformFreeCarry;
    public bool CanPerformContractWork;
    public bool CanBeEmployed;
    public float CarryMultiplier;

    [Space(10)]
    public WorkerAnimation FreeWorkerAnimation;
    public WorkerAnimation DefaultAnimation;
}
