/*
 * Tracks rolling game statistics for food production, food consumption and four kinds of damage,
 * each as a TimedStatList whose window is Game.Settings.SecondsPerDay. Init must run first because
 * it creates the lists. Update then refreshes every list roughly twice per second of frame time.
 * Save persists only the two food lists, and Load reads them back with version checks, reading and
 * discarding blocks that older saves carry. In this file RingBufferStat is only constructed for
 * that discarding, and AmountTimeStat is the timestamped int or float sample the lists store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MSLib;

[System.Serializable]
public class Statistics
{
    public TimedStatList FoodProductionStat;
    public TimedStatList FoodConsumtionStat;
    public TimedStatList HealthDamageStat;
    public TimedStatList EnergyDamageStat;
    public TimedStatList PoisonDamageStat;
    public TimedStatList HungerDamageStat;

    /// <summary>
    /// Seconds of UnityEngine.Time.deltaTime accumulated since the last refresh.
    /// </summary>
    private float _lastTimeChecked = 0;
    
    /// <summary>
    /// Creates the six lists, each keeping samples for SecondsPerDay seconds of world time. Update,
    /// Save and Load dereference them, so this must run before any of those.
    /// </summary>
    public void Init(World world)
    {
        FoodProductionStat = new TimedStatList(Game.Settings.SecondsPerDay);
        FoodConsumtionStat = new TimedStatList(Game.Settings.SecondsPerDay);
        
        HealthDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
        EnergyDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
        PoisonDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
        HungerDamageStat = new TimedStatList(Game.Settings.SecondsPerDay);
    }

    public void Update(World world)
    {
        // The check runs before this frame's delta is added, so a refresh happens on the first
        // call after more than half a second has built up; at 60 frames per second that is about
        // every 31 frames.
        if (_lastTimeChecked > 0.5f)
        {
            _lastTimeChecked = 0f;
            FoodProductionStat.Update(world);
            FoodConsumtionStat.Update(world);
            
            HealthDamageStat.Update(world);
            EnergyDamageStat.Update(world);
            PoisonDamageStat.Update(world);
            HungerDamageStat.Update(world);
        }

        _lastTimeChecked += UnityEngine.Time.deltaTime;
    }

    /// <summary>
    /// Only the food lists are written, so after Load the four damage lists stay as Init created
    /// them; Load must read exactly these two blocks.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        FoodProductionStat.Write(writer);
        FoodConsumtionStat.Write(writer);
    }

    public void Load(BinaryReader reader, uint version)
    {
        // Saves below version 7 store a count followed by Int32/Single pairs. These are read and
        // dropped so the stream stays aligned, and all lists keep their Init state.
        if (version < 7)
        {
            int count = reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                reader.ReadInt32();
                reader.ReadSingle();
            }

            return;
        }
        
        FoodProductionStat.Read(reader, version);

        // Food consumption is present from version 27 on; earlier saves leave that list as Init
        // created it.
        if (version > 26)
        {
            FoodConsumtionStat.Read(reader, version);
        }

        // Saves below version 98 contain four further blocks in RingBufferStat layout (Int32
        // count, Single mean, Single sum). Reading them into a discarded buffer only advances the
        // reader.
        if (version < 98)
        {
            var notUsed = new RingBufferStat(50, 0);
            notUsed.Read(reader, version);
            notUsed.Read(reader, version);
            notUsed.Read(reader, version);
            notUsed.Read(reader, version);
        }
    }


    public abstract class StatList
    {
        public float Mean { get; protected set; }
        public float Sum { get; protected set; }
    }
    /// <summary>
    /// Keeps samples with world timestamps. Sum is the total of samples younger than _duration
    /// seconds plus a carried-over amount that shrinks in steps.
    /// </summary>
    public class TimedStatList : StatList
    {
        public int Count => Data.Count;
        private int                                 _duration;
        private List<AmountTimeStat>                Data;
        private List<AmountTimeStat>                _toRemove;
        /// <summary>
        /// Total restored by Read or Reset. Samples are not saved, so after loading this carries
        /// their sum into Sum and is decayed in Update.
        /// </summary>
        private float _lastSaveSum = 0;
        /// <summary>
        /// World time after which the next decay step may run; 0 lets the first Update after Read
        /// or Reset apply one at once.
        /// </summary>
        private double _lastResetTime;
        private float _reduce = 1;
        private float _reduceFactor = 0.1f;

        public void Reset(float sum, float newMean)
        {
            Data.Clear();
            Mean = newMean;
            _lastSaveSum = sum;
            _lastResetTime = 0;
        }

        public void Add(int value, double time)
        {
            Data.Add(new AmountTimeStat(value, time));
        }
        public void Add(float value, double time)
        {
            Data.Add(new AmountTimeStat(value, time));
        }

        public TimedStatList(int duration)
        {
            _duration = duration;
            Data = new List<AmountTimeStat>();
            _toRemove = new List<AmountTimeStat>();
        }
        
        /// <summary>
        /// Writes only the window length, Mean and Sum; the individual samples are lost, which is
        /// why Read folds Sum into _lastSaveSum.
        /// </summary>
        public void       Write(BinaryWriter writer)
        {
            writer.Write(_duration);
            writer.Write(Mean);
            writer.Write(Sum);
        }
        
        public     void   Read(BinaryReader reader, uint version)
        {
            _duration = reader.ReadInt32();
            Data = new List<AmountTimeStat>();
            Mean = reader.ReadSingle();
            Sum = reader.ReadSingle();
            _lastSaveSum = Sum;
            _lastResetTime = 0;
            // The decay step is Sum divided by the seconds per step, but at least 1. With
            // _duration 600 and Sum 300, steps come every 60 s of world time and _reduce is 300 /
            // 60 = 5, so the carried 300 reaches 0 after 60 steps. A duration of 0 or less falls
            // back to a step of 1.
            _reduce = _duration > 0 ? Math.Max(Sum / (_duration * _reduceFactor), 1) : 1;
        }
        
        /// <summary>
        /// Recomputes Sum from live samples. A sample is live while its time plus _duration is
        /// later than the world clock, e.g. with _duration 600 a sample at 100 counts until the
        /// clock reaches 700.
        /// </summary>
        public void Update(World world)
        {
            float sum = 0;
            for (int i = 0; i < Data.Count; i++)
            {
                var ele = Data[i];
                var time = ele.Time;
                if (time + _duration > world.Time.Time)
                {
                    float amount;
                    if (ele.UseFloat)
                    {
                        amount = ele.AmountF;
                    }
                    else
                    {
                        amount = ele.Amount;
                    }
                    sum += amount;
                }
                else
                {
                    _toRemove.Add(ele);
                }
            }

            Sum = _lastSaveSum + sum;

            // Sum above already includes the carried amount, so this step shows up on the next
            // Update. The amount is floored at 0, so Sum never falls below the live samples.
            if (_lastSaveSum > 0 && _lastResetTime < world.Time.Time)
            {
                _lastResetTime = world.Time.Time + _duration * _reduceFactor;
                _lastSaveSum -= _reduce;
                if (_lastSaveSum < 0)
                {
                    _lastSaveSum = 0;
                }
            }
            
            
            // With no samples, Mean keeps its previous value, including one restored by Read.
            if (Data.Count > 0)
            {
                Mean = Sum / Data.Count;
            }

            // Expired samples were only collected during the loop and are removed now, since
            // removing from Data while indexing through it would skip entries.
            foreach (var ele in _toRemove)
            {
                Data.Remove(ele);
            }
            
            _toRemove.Clear();
        }
    }

    /// <summary>
    /// Fixed-size circular buffer of samples. Sum and Mean cover every sample added since the last
    /// reset, while the array keeps only the most recent Data.Length of them.
    /// </summary>
    public class RingBufferStat : StatList
    {
        public int                                  Count;
        private AmountTimeStat[]         Data;
        private int                                 _nextIndex;
        private bool                                _atLeastOneCycle;
        private bool _clamp;
        private float _min;
        private float _max;

        public RingBufferStat(int duration, float defaultMean) : this(duration, defaultMean, false, 0, 0)
        {
        }
        
        public RingBufferStat(int duration, float defaultMean, bool clamp, float min, float max)
        {
            Init(duration, defaultMean);
            _clamp = clamp;
            _min = min;
            _max = max;
        }

        /// <summary>
        /// True once writes have wrapped around at least once, meaning every slot holds a sample.
        /// </summary>
        public        bool Use                 => _atLeastOneCycle;
        /// <summary>
        /// Returns the most recently written sample: the slot before _nextIndex, or the last array
        /// slot after a wrap when _nextIndex is 0. Before any write it returns a zero sample.
        /// </summary>
        public        AmountTimeStat Last()
        {
            if(!_atLeastOneCycle)
            {
                if (_nextIndex < 1)
                {
                    return new AmountTimeStat(0, 0);
                }

                return Data[_nextIndex - 1];
            }
            
            if(_nextIndex >= 1)
            {
                return Data[_nextIndex - 1];
            }

            return Data[Data.Length - 1];
        }
        
        /// <summary>
        /// Returns the sample written before the last one, wrapping the index after a full cycle.
        /// With 50 slots and _nextIndex 1 that is Data[50 + 1 - 2] = Data[49]; with _nextIndex 0 it
        /// is Data[48].
        /// </summary>
        public        AmountTimeStat Previous()
        {
            if(!_atLeastOneCycle)
            {
                if (_nextIndex <= 1)
                {
                    return new AmountTimeStat(0, 0);
                }

                return Data[_nextIndex - 2];
            }
            
            if(_nextIndex >= 2)
            {
                return Data[_nextIndex - 2];
            }

            return Data[Data.Length + _nextIndex - 2];
        }
        
        
        public void   Write(BinaryWriter writer)
        {
            // support for old format
            writer.Write(Count);
            writer.Write(Mean);
            writer.Write(Sum);
        }

        /// <summary>
        /// Uses the saved count as the new buffer capacity, with every slot empty and Count at 0,
        /// while Mean and Sum take the saved values.
        /// </summary>
        public     void   Read(BinaryReader reader, uint version)
        {

            int count = reader.ReadInt32();
            
            _atLeastOneCycle = false;
            _nextIndex = 0;
            
            Data = new AmountTimeStat[count];
            Mean = reader.ReadSingle();
            Sum = reader.ReadSingle();
            Count = 0;
        }

        private void Init(int duration, float defaultmean)
        {
            _atLeastOneCycle = false;

            Data = new AmountTimeStat[duration];
            Mean = defaultmean;
            Count = 0;
        }

        /// <summary>
        /// Hands out the current write slot and advances modulo the capacity. With 3 slots the ids
        /// run 0, 1, 2, 0, and the wrap flag is set when the index first returns to 0.
        /// </summary>
        private int GetNextID()
        {
            int id = _nextIndex;
            _nextIndex = (_nextIndex + 1) % Data.Length;
            if(!_atLeastOneCycle && _nextIndex == 0)
            {
                _atLeastOneCycle = true;
            }

            return id;
        }

        /// <summary>
        /// Clamps when enabled and overwrites the oldest slot once the buffer is full. Sum and Mean
        /// are updated incrementally over all additions, not only those still in the buffer.
        /// </summary>
        public void Add(float value, float time)
        {
            float newValue = _clamp ? UnityEngine.Mathf.Clamp(value, _min, _max) : value;
            Data[GetNextID()] = new AmountTimeStat(newValue, time);
            Count++;
            
            Sum += newValue;
            Mean = Sum / Count;
        }

        /// <summary>
        /// Rewinds the write position without clearing slots. After the Add, Count is 1 and both
        /// Sum and Mean equal the new value, clamped if clamping is enabled.
        /// </summary>
        public void ResetToCurrent(float newval, float time)
        {
            _atLeastOneCycle = false;
            _nextIndex = 0;
            Count = 0;
            Mean = 0;
            Sum = 0;
            Add(newval, time);
        }

        /// <summary>
        /// Recomputes from slot 0 up to the first slot whose Time is 0 or less, and takes that
        /// slot's index as Count. A sample recorded at time 0 therefore ends the scan. If no such
        /// slot exists, Count keeps its value.
        /// </summary>
        public void Update()
        {
            float sum = 0;
            for (int i = 0; i < Data.Length; i++)
            {
                var ele = Data[i];
                var time = ele.Time;
                if (time > 0)
                {
                    float amount;
                    if (ele.UseFloat)
                    {
                        amount = ele.AmountF;
                    }
                    else
                    {
                        amount = ele.Amount;
                    }
                    sum += amount;
                }
                else
                {
                    Count = i;
                    break;
                }
            }

            if (Count > 0)
            {
                Sum = sum;
                Mean = Sum / Count;
            }
            else
            {
                Sum = Mean = 0;
            }
        }
    }
    /// <summary>
    /// One timestamped sample holding either an int or a float. UseFloat tells readers which field
    /// carries the value; the other field is 0.
    /// </summary>
    public struct AmountTimeStat
    {
        public readonly bool  UseFloat;
        public readonly double  Time;
        public readonly int   Amount;
        public readonly float AmountF;
        public AmountTimeStat(int amount, double time)
        {
            Amount  = amount;
            AmountF = 0;
            Time    = time;
            UseFloat = false;
        }  
        public AmountTimeStat(float amount, double time)
        {
            UseFloat = true;
            AmountF  = amount;
            Amount   = 0;
            Time     = time;
        }
    }
}
