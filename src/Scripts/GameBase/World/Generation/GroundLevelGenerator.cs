/*
 * Paints a ground-type map into Settings.GeneratedGround, which starts as a copy of GroundBlocked
 * in which black pixels are the fillable area. CreateMap counts the black pixels and drops random
 * seed pixels for each ground type. It then grows regions from those seeds, either in random list
 * order or as a FIFO flood, until each colour's share of the black pixels reaches that type's
 * PercentageOfGround. Pixels still black afterwards go to the colour with the largest remaining
 * deficit, and optional kernel passes then blur the coloured area. The whole job is a coroutine
 * that yields after about 15 ms of filling; _numberOfOccupiedFields and _emptyFields carry the
 * counts between the stages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;

public class GroundLevelGenerator : ScriptableObject
{
    public GroundLevelGeneratorSettings Settings;

    /// <summary>
    /// Per-colour counters of coloured pixels, rebuilt at the start of each fill method.
    /// CreateMap's remainingColor uses the same index order.
    /// </summary>
    private List<GroundNumbers> _numberOfOccupiedFields = new();

    /// <summary>
    /// Number of black pixels in the first scan. Every percentage is computed as counter /
    /// _emptyFields * 100.
    /// </summary>
    private int _emptyFields;

    //smoothness
    private int _minColouredY = 100;
    /// <summary>
    /// Bounding box of black pixels, widened during CreateMap's first scan so filterPass visits
    /// only that area.
    /// </summary>
    private int _maxColouredY;
    private int _minColouredX = 130;
    private int _maxColouredX;

    //3x3 filter
    private readonly float[] _neighbourKernel = {
        5f, 5f, 5f,
        5f, 0f, 5f,
        5f, 5f, 5f
    };
    /// <summary>
    /// Default struct equality compares X, Y and Colour, so List.Contains or Queue.Contains treats
    /// the same pixel with a different colour as a separate entry.
    /// </summary>
    struct MapField
    {
        public int X;
        public int Y;
        public Color Colour;
        public MapField(int x, int y, Color colour)
        {
            X = x;
            Y = y;
            Colour = colour;
        }
    }
    
    /// <summary>
    /// Running count of the pixels painted in one colour.
    /// </summary>
    private class GroundNumbers
    {
        public Color Colour;
        private int _number;

        public GroundNumbers(Color colour)
        {
            _number = 0;
            Colour = colour;
        }

        public void IncrementNumber()
        {
            _number++;
        }

        public int GetNumber()
        {
            return _number;
        }
    }

    public IEnumerator CreateMap()
    {
        // The copy is written with SetPixels32 and Apply(false), which uploads the pixels without
        // rebuilding mipmaps.
        Settings.GeneratedGround =
            new Texture2D(Settings.GroundBlocked.width, Settings.GroundBlocked.height);

        Settings.GeneratedGround.SetPixels32(Settings.GroundBlocked.GetPixels32());
        Settings.GeneratedGround.Apply(false);

        var startSeedlings = new List<MapField>();
        
        //get amount of empty pixels
        _emptyFields = 0;
        for (int y = 0; y < Settings.GeneratedGround.height; ++y)
        {
            for (int x = 0; x < Settings.GeneratedGround.width; ++x)
            {
                if (Settings.GeneratedGround.GetPixel(x, y) == Color.black)
                {
                    _emptyFields++;

                    //remember the area that will be colored
                    //to make the filter faster and not go over the whole picture
                    if (y > _maxColouredY) _maxColouredY = y;
                    if (y < _minColouredY) _minColouredY = y;
                    if (x > _maxColouredX) _maxColouredX = x;
                    if (x < _minColouredX) _minColouredX = x;
                }
            }
        }

        //determine ghround level seed positions
        foreach (var type in Settings.UsedGrounds)
        {
            // Types with a 0 percentage get no seeds.
            if(type.PercentageOfGround == 0) continue;
            var groundSeedlings = type.StartSeedlings;
            for (int seedIndex = 0; seedIndex < groundSeedlings; ++seedIndex)
            {
                bool done = false;
                // Draws random positions until one lands on a black pixel, then tags it with the
                // type's TextureColor.
                while (done == false)
                {
                    var field = GetRandomSeedPosition();
                    if (Settings.GeneratedGround.GetPixel(field.X, field.Y) == Color.black)
                    {
                        field.Colour = type.Settings.TextureColor;
                        startSeedlings.Add(field);
                        done = true;
                    }
                }
            }
        }
        
        yield return true;

        // Organic mode picks pending pixels at random, so region edges grow ragged. Any other mode
        // grows them in FIFO rings around each seed.
        if (Settings.MapFillType == GroundLevelGeneratorSettings.FillType.Organic)
        {
            // Yielding the started coroutine waits until the fill has finished.
            yield return Game.SceneReferences.StartCoroutine(FillMapListRandomAccess(startSeedlings));
        }
        else
        {
            yield return Game.SceneReferences.StartCoroutine(FillMapQueue(startSeedlings));
        }

        Settings.GeneratedGround.Apply(false);
        
        //reassign noncolored pixel to fill out missing numbers (not 100 % accurate)
        int index = 0;
        var color = Color.black;
        // Percentage points each colour still lacks. For example, a target of 40 with 300 of 1000
        // pixels painted gives 40 - 30 = 10.
        var remainingColor = new int[_numberOfOccupiedFields.Count];
        foreach (var groundType in _numberOfOccupiedFields)
        {
            if (Settings.UsedGrounds.Find(g => g.Settings.TextureColor == groundType.Colour).PercentageOfGround == 0)
                remainingColor[index] = 0;
            else
            {
                remainingColor[index] = Settings.UsedGrounds
                    .Find(g => g.Settings.TextureColor == groundType.Colour).PercentageOfGround -
                                          Mathf.RoundToInt((float) groundType.GetNumber() / _emptyFields * 100);
            }
            index++;
        }

        for (int y = 0; y < Settings.GeneratedGround.height; ++y)
        {
            for (int x = 0; x < Settings.GeneratedGround.width; ++x)
            {
                if (Settings.GeneratedGround.GetPixel(x, y) == Color.black)
                {
                    // The deficits are not reduced while pixels are assigned here, so every
                    // leftover pixel gets the same colour (ties go to the lower index). If no
                    // deficit is above zero, color stays at its initial black.
                    var higherPercentage = 0;

                    for (int i = 0; i < remainingColor.Length; ++i)
                        if (remainingColor[i] > higherPercentage)
                        {
                            higherPercentage = remainingColor[i];
                            color = _numberOfOccupiedFields[i].Colour;
                        }
                    Settings.GeneratedGround.SetPixel(x, y, color);
                }
            }
        }

        // Each pass replaces pixels in place, so later pixels in a pass already read smoothed
        // neighbours.
        if (Settings.SmoothAreas)
        {
            for (int i = 0; i < Settings.NumberOfPasses; ++i)
                filterPass(_neighbourKernel);
        }
        Settings.GeneratedGround.Apply();
        yield return true;
    }

    private IEnumerator FillMapListRandomAccess(List<MapField> startSeedlings)
    {
        //time saving
        var watch = new Stopwatch();
        // The stopwatch time-slices the fill: once 15 ms have passed, the loop yields a frame and
        // restarts the timer.
        watch.Start();
        
        var listFields = new List<MapField>();

        //find all ground types in this map level
        _numberOfOccupiedFields.Clear();
        //add neighbours of seeds to list
        foreach (var field in startSeedlings)
        {
            // The 3x3 neighbour loop includes the centre offset, so the seed pixel itself becomes
            // a candidate. Seeds are not painted directly.
            AddNeighbours(new MapField(field.X, field.Y, field.Colour), ref listFields);
            var coordFieldToCount = new GroundNumbers(field.Colour);

            var found = false;
            // Registers the seed colour so that ColorFieldList's Find has a counter for it.
            if (_numberOfOccupiedFields.Count == 0)
                _numberOfOccupiedFields.Add(new GroundNumbers(field.Colour));
            foreach (var n in _numberOfOccupiedFields)
            {
                if (coordFieldToCount.Equals(n))
                {
                    found = true;
                    n.IncrementNumber();
                }
            }

            //for all colors that are not included
            if (!found)
                _numberOfOccupiedFields.Add(new GroundNumbers(field.Colour));
        }
        
        //while fields can be colored
        while (listFields.Count > 0)
        {
            if (watch.ElapsedMilliseconds > 15)
            {
                yield return null;
                watch.Restart();
            }
                
            ColorFieldList(ref listFields);
        }
        
    }

    /// <summary>
    /// Removes one random pending pixel and paints it only while its colour is below target.
    /// Painted pixels push their black neighbours onto the list; unpainted ones are dropped with no
    /// neighbours added.
    /// </summary>
    private void ColorFieldList(ref List<MapField> list)
    {
        //find the next pixel to color
        int id = Mathf.RoundToInt(Random.Range(0.0f, list.Count - 1));
        MapField coord = list[id];
        list.RemoveAt(id);

        GroundNumbers coordFieldToCount = _numberOfOccupiedFields.Find(n => n.Colour == coord.Colour);

        //check if this pixel shouldn't be left empty
        if (Mathf.RoundToInt((float) coordFieldToCount.GetNumber() / _emptyFields * 100) <
            Settings.UsedGrounds.Find(g => g.Settings.TextureColor == coord.Colour).PercentageOfGround)
        {
            coordFieldToCount.IncrementNumber();

            Settings.GeneratedGround.SetPixel(coord.X, coord.Y, coord.Colour);

            //add the pixels neighbours to that list
            AddNeighbours(coord, ref list);
        }
    }

    private void AddNeighbours(MapField coords, ref List<MapField> list)
    {
        if (list == null) return;

        // At 50 or more entries, one pending pixel is processed first, and that call can itself
        // add neighbours through this method.
        if (list.Count >= 50)
            ColorFieldList(ref list);

        int x = coords.X;
        int y = coords.Y;
        var color = coords.Colour;

        var _ = Settings.GeneratedGround.GetPixel(x, y);

        for (int offsetX = -1; offsetX <= 1; ++offsetX)
        {
            for (int offsetY = -1; offsetY <= 1; ++offsetY)
            {
                var neighbour = new MapField(x + offsetX, y + offsetY, color);
                // Only pixels that are still black are added, so painted pixels are never queued
                // again.
                if (Settings.GeneratedGround.GetPixel(neighbour.X, neighbour.Y) == Color.black 
                    && list.Contains(neighbour) == false)
                {
                    list.Add(neighbour);
                }
            }
        }
    }

    /// <summary>
    /// Same flow as FillMapListRandomAccess, but pending pixels are taken in FIFO order.
    /// </summary>
    private IEnumerator FillMapQueue(List<MapField> startSeeds)
    {
        var queue = new Queue<MapField>();
        
         //time saving
         var watch = new Stopwatch();
         watch.Start();
        
        //find all ground types in this map level
        _numberOfOccupiedFields.Clear();
        //add neighbours of seeds to list
        foreach (var field in startSeeds)
        {
            EnqueueNeighbours(new MapField(field.X, field.Y, field.Colour), ref queue);
            var coordFieldToCount = new GroundNumbers(field.Colour);

            var found = false;
            if (_numberOfOccupiedFields.Count == 0)
                _numberOfOccupiedFields.Add(new GroundNumbers(field.Colour));
            foreach (var n in _numberOfOccupiedFields)
            {
                if (coordFieldToCount.Equals(n))
                {
                    found = true;
                    n.IncrementNumber();
                }
            }

            //for all colors that are not included
            if (!found)
                _numberOfOccupiedFields.Add(new GroundNumbers(field.Colour));
        }
        
        //while fields can be colored
        while (queue.Count > 0)
        {
            if (watch.ElapsedMilliseconds > 15)
            {
                yield return null;
                watch.Restart();
            }
            ColorFieldQueue(ref queue);
        }
    }
    
    private void ColorFieldQueue(ref Queue<MapField> queue)
    {
        //get next field
        var coord = queue.Dequeue();

        //how many pixels of that color are left? (to make full picture later)
        GroundNumbers coordFieldToCount = _numberOfOccupiedFields.Find(n => n.Colour == coord.Colour);

        //check if this pixel shouldn't be left empty
        if (Mathf.RoundToInt((float) coordFieldToCount.GetNumber() / _emptyFields * 100) <
            Settings.UsedGrounds.Find(g => g.Settings.TextureColor == coord.Colour).PercentageOfGround)
        {
            coordFieldToCount.IncrementNumber();

            Settings.GeneratedGround.SetPixel(coord.X, coord.Y, coord.Colour);


            //enqueue neighboring pixels
            EnqueueNeighbours(coord, ref queue);
        }
        
        // Uploads the texture after every dequeued pixel, whether or not it was painted.
        Settings.GeneratedGround.Apply(false);
    }

    private void EnqueueNeighbours(MapField coords, ref Queue<MapField> queue)
    {
        if (queue == null) return;

        // Same 50-entry cap as AddNeighbours, using ColorFieldQueue.
        if (queue.Count >= 50)
            ColorFieldQueue(ref queue);
        
        int x = coords.X;
        int y = coords.Y;
        var color = coords.Colour;

        var _ = Settings.GeneratedGround.GetPixel(x, y);

        for (int offsetX = -1; offsetX <= 1; ++offsetX)
        {
            for (int offsetY = -1; offsetY <= 1; ++offsetY)
            {
                var neighbour = new MapField(x + offsetX, y + offsetY, color);
                if (Settings.GeneratedGround.GetPixel(neighbour.X, neighbour.Y) == Color.black && 
                    queue.Contains(neighbour) == false)
                {
                    queue.Enqueue(neighbour);
                }
            }
        }
    }

    //smoothes results
    private void filterPass(float[] kernel)
    {
        // just in case
        if (kernel.Length != 9) return;

        //only colored area
        for (int y = _minColouredY; y <= _maxColouredY; ++y)
        {
            for (int x = _minColouredX; x <= _maxColouredX; ++x)
            {
                int kernelSum = 0;
                foreach (int weight in kernel)
                {
                    // Weights are truncated to int before summing: eight weights of 5 give 40.
                    kernelSum += (int) weight;
                }

                var dot = kernelSum;
                // The centre weight is 0, so with the default kernel, sum / 40 is the plain mean
                // of the eight neighbours, alpha included.
                var sum = kernel[0] * Settings.GeneratedGround.GetPixel(x + 1, y - 1)
                          + kernel[1] * Settings.GeneratedGround.GetPixel(x + 1, y)
                          + kernel[2] * Settings.GeneratedGround.GetPixel(x + 1, y + 1)
                          + kernel[3] * Settings.GeneratedGround.GetPixel(x, y - 1)
                          + kernel[4] * Settings.GeneratedGround.GetPixel(x, y)
                          + kernel[5] * Settings.GeneratedGround.GetPixel(x, y + 1)
                          + kernel[6] * Settings.GeneratedGround.GetPixel(x - 1, y - 1)
                          + kernel[7] * Settings.GeneratedGround.GetPixel(x - 1, y)
                          + kernel[8] * Settings.GeneratedGround.GetPixel(x - 1, y + 1);
    
                var newColor = sum / dot;
                
                Settings.GeneratedGround.SetPixel(x, y, newColor);
            }
        }
    }
    
    /// <summary>
    /// Random.Range with ints excludes the maximum, so x lies in 0..width-1 and RoundToInt changes
    /// nothing. The black colour is replaced by the caller.
    /// </summary>
    private MapField GetRandomSeedPosition()
    {
        // get random position
        return new MapField(Mathf.RoundToInt(Random.Range(0, Settings.GroundBlocked.width)),
            Mathf.RoundToInt(Random.Range(0, Settings.GroundBlocked.height)),
            Color.black);
    }
}
