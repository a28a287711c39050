/*
 * Exposes a single Transform, BackgroundObjectRoot, for other code to set or read.
 */
using UnityEngine;

namespace Assets.Scripts.Systems
{
    public class BiomeTileBehaviour : MonoBehaviour
    {
        public Transform BackgroundObjectRoot;
    }
}
