/*
 * The throw keeps three pieces of state. Flight duration and arc height are fixed at start from
 * the animal's movement state. A caught flag makes sure the catch animation and sound fire only
 * once. UpdatePlaying places the meal each frame and ends the interaction after flight plus reset
 * delay. Ending it and Abort both clear Animal.FoodThrowStarted. Only duration and height are
 * saved, and the caught flag is rebuilt from elapsed time after loading.
 */
using System.IO;
using UnityEngine;
using Utilities;

// A meal thrown by the catapult: once the mission's work is under way and the start delay has passed it flies in an
// arc from the building to the Onbu's mouth (higher and longer while the Onbu walks), is caught, and after the reset
// delay the Onbu can be fed again (Animal.FoodThrowStarted).
public class OnbuFoodThrow : AnimalWorldInteraction
{
    public Vector3 CatchPoint;

    private float _flightDuration;
    private float _height;
    private bool _caught;

    protected override InteractionType Type => InteractionType.FoodThrow;

    protected override unsafe bool CanStart(World world, FieldOccupant occupant)
    {
        // Both must hold: the building's work has made some progress, and at least
        // FoodThrowStartDelay seconds have passed since Animal.FoodThrowTime.
        return occupant.Cold->Work.Percentage > 0
               && world.Time.Time - world.Animal.FoodThrowTime >= Game.Settings.AnimalStatSettings.FoodThrowStartDelay;
    }

    protected override unsafe void OnStart(World world, FieldOccupant occupant)
    {
        var settings = Game.Settings.AnimalStatSettings;
        bool walking = world.Animal.MovementState == AnimalMovementState.Walking
                       || world.Animal.MovementState == AnimalMovementState.Running;
        _flightDuration = walking ? settings.FoodThrowDurationWalking : settings.FoodThrowDurationResting;
        _height = walking ? settings.FoodThrowHeightWalking : settings.FoodThrowHeightResting;
        occupant.Cold->FoodThrowInitiated = true;
    }

    public override void InitAfterLoad(World world)
    {
        // Recomputed rather than saved, so a throw loaded after its flight already ended does not
        // replay the catch animation and sound.
        _caught = Started && GetElapsedTime(world) >= _flightDuration;
        base.InitAfterLoad(world);
    }

    protected override void Place(float elapsed)
    {
        // A zero flight duration puts the meal straight at the catch point.
        float t = _flightDuration > 0 ? Mathf.Clamp01(elapsed / _flightDuration) : 1f;
        // The term 4t(1-t) is 0 at both ends and 1 at t = 0.5, so the arc peaks exactly at _height
        // midway. For example, with _height 2 at t = 0.25 the lift is 2 * 4 * 0.25 * 0.75 = 1.5.
        transform.position = Vector3.Lerp(StartPoint, CatchPoint, t) + Vector3.up * (_height * 4f * t * (1f - t));
    }

    protected override bool UpdatePlaying(World world, float elapsed)
    {
        Place(elapsed);

        if (!_caught && elapsed >= _flightDuration)
        {
            _caught = true;
            AnimalSystem.RequestAnimalAnimation(world, "CatchFood");
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.CatchFood, CatchPoint);
        }

        // The interaction stays alive after the catch, for example a 2 s flight with a 1 s reset
        // delay finishes at elapsed 3.
        if (elapsed < _flightDuration + Game.Settings.AnimalStatSettings.FoodThrowResetDelay)
        {
            return false;
        }

        world.Animal.FoodThrowStarted = false;
        return true;
    }

    protected override void Abort(World world)
    {
        world.Animal.FoodThrowStarted = false;
        base.Abort(world);
    }

    protected override void SaveData(BinaryWriter writer)
    {
        // The write order must match LoadData.
        writer.Write(_flightDuration);
        writer.Write(_height);
    }

    protected override void LoadData(BinaryReader reader, uint version)
    {
        _flightDuration = reader.ReadSingle();
        _height = reader.ReadSingle();
    }
}
