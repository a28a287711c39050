/*
 * Builds and issues every per-frame draw of the world: ground cells, occupant sprites, workers,
 * speech bubbles, tool overlays and debug gizmos. All of them are instanced quads held in CPU-side
 * arrays, copied into compute buffers and drawn with Graphics.DrawProcedural over one shared index
 * buffer. Init allocates the index buffer, a ground texture array and fixed-capacity pass sets
 * (one main set plus eight per-thread sets), and Destroy releases their GPU buffers. Each Render
 * call first computes a grid-space culling rectangle, then fills the passes, then uploads and
 * draws each non-empty pass and resets its count to zero. Ground and occupants can be split over
 * the thread pool, with each thread writing only its own pass; everything else is appended to the
 * main set on the calling thread. The culling rectangle, slice sizes and thread counter are static
 * values that Render writes before the batch methods read them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Assets.Scripts.Systems.InteractionStates;
using Core.BatchRendering.Textures;
using MSLib.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Utilities;
using Assets.Scripts.Settings;

/// <summary>
/// All state is static and shared by every caller, so the class serves a single world at a time;
/// Init must run before Render or Destroy.
/// </summary>
public static class RenderSystem
{
    /// <summary>
    /// Shader property IDs are resolved once, when the class is first used, so the per-frame
    /// SetGlobalFloat and SetBuffer calls do not look up strings.
    /// </summary>
    private static readonly int _MidMapBias = Shader.PropertyToID("MidMapBias");
    private static readonly int _OutlineSize = Shader.PropertyToID("_OutlineSize");
    private static readonly int _BillboardCosAngle = Shader.PropertyToID("BillboardCosAngle");
    private static readonly int _BillboardSinAngle = Shader.PropertyToID("BillboardSinAngle");
    private static readonly int _MainTex = Shader.PropertyToID("_MainTex");
    /// <summary>
    /// LayerMask.NameToLayer returns -1 when no layer of that name exists in the project; the draws
    /// below pass these values straight through as their render layer.
    /// </summary>
    private static readonly int _IDLayer = LayerMask.NameToLayer("ID");
    private static readonly int _FlatGroundLayer = LayerMask.NameToLayer("FlatGround");
    private static readonly int _Data = Shader.PropertyToID("_Data");
    /// <summary>
    /// One ground pass per render thread, each sized for at most ceil(GridWidth / 8) columns of the
    /// grid; RenderGridBatch writes into the entry whose index matches its context.
    /// </summary>
    private static GroundPass[] _threadGroundPass;
    /// <summary>
    /// Ground pass sized for every grid cell; only the single-threaded path fills it, by swapping
    /// it into slot 0 of _threadGroundPass for the duration of one batch.
    /// </summary>
    private static GroundPass _groundPass;
    /// <summary>
    /// Main pass set, sized for GridCount entries; workers, overlays, gizmos and single-threaded
    /// occupant rendering all append here.
    /// </summary>
    private static RenderPasses _pass;
    /// <summary>
    /// Per-thread pass sets, each sized for a 1/8 share of the grid, so occupant batch threads
    /// never append to the same arrays or counters.
    /// </summary>
    private static RenderPasses[] _passes;
    /// <summary>
    /// Shared quad index buffer; every DrawProcedural call reads Count * 6 indices from it, two
    /// triangles per instance.
    /// </summary>
    private static GraphicsBuffer _indexBuffer;

    /// <summary>
    /// Allocates all GPU-side resources for the given world's size and reads fields, materials and
    /// the atlas from Game.Settings, which must already be loaded.
    /// </summary>
    public static void Init(World world)
    {
        // Forces the next Render to upload every buffer, even when OnlySendDataInFirstFrame is
        // set.
        _firstFrame = true;

        // Starts each initialization with an empty queue of sprites that still need Init.
        _uninitializedSprites = new ConcurrentDictionary<SpriteData, byte>();


        // Two quads per grid cell set the index buffer's size; each quad uses 6 indices over 4
        // vertices.
        int quadCount        = world.GridCount * 2;
        _indexBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Index, quadCount * 6, sizeof(int));
        var indices = new int[quadCount * 6];
        int i       = 0;
        int l       = 0;
        // Quad j uses vertices l to l + 3 with l = 4j and emits the triangles (l, l+2, l+1) and
        // (l+2, l+3, l+1); for j = 1 that is 4, 6, 5 and 6, 7, 5. No vertex buffer is bound for
        // the draws, so the shaders see only these index values; changing the order changes which
        // corner each vertex becomes.
        for (int j = 0; j < quadCount; j++)
        {
            indices[i++] = l;
            indices[i++] = l + 2;
            indices[i++] = l + 1;
            indices[i++] = l + 2;
            indices[i++] = l + 3;
            indices[i++] = l + 1;
            l += 4;
        }

        _indexBuffer.SetData(indices);

        // Field textures are packed into one Texture2DArray with layer j holding field j, so a
        // field's index is also its layer in the ground material.
        var fields = Game.Settings.Fields;
        Shader.SetGlobalInt("_FieldCount", fields.Length);
        Texture2DArray textureArray = null;
        for (int j = 0; j < fields.Length; j++)
        {
            var tex = fields[j].Texture;
            // The array takes its width, height and format from field 0, so every other field
            // texture must match them for SetPixels32 to accept its pixels.
            if (j == 0)
            {
                textureArray = new Texture2DArray(tex.width, tex.height, fields.Length, tex.format, false);
            }

            textureArray.SetPixels32(tex.GetPixels32(), j);
        }

        // Apply uploads all layers to the GPU once; the array was created with mipChain false, so
        // it has no mip levels.
        textureArray.Apply();

        // The main ground pass has room for every cell, which the single-threaded path needs
        // because one batch then covers all visible columns.
        _groundPass = new GroundPass(Game.Settings.FloorMaterial, textureArray, world.GridCount);

        // Fixed slice count: RenderGrid and RenderOccupants both split work into exactly this many
        // parts and run the last part on the calling thread.
        const int renderThreadCount = 8;
        // The most cells one column slice can cover, ceil(GridWidth / 8) * GridHeight; for a 100 x
        // 50 grid that is (107 / 8) * 50 = 13 * 50 = 650.
        int       maxLength         = ((world.GridWidth + renderThreadCount - 1) / renderThreadCount) * world.GridHeight;

        _threadGroundPass = new GroundPass[renderThreadCount];
        _renderGridBatchContexts = new GridBatchContext[renderThreadCount];
        for (int j = 0; j < _threadGroundPass.Length; j++)
        {
            // All ground passes share the floor material and texture array and differ only in
            // capacity.
            _threadGroundPass[j] = new GroundPass(Game.Settings.FloorMaterial, textureArray, maxLength);

            // Context j is paired with ground pass j and pass set j; the same context objects are
            // reused for occupant batches.
            _renderGridBatchContexts[j] = new GridBatchContext
            {
                World = world,
                Index = j,
            };
        }

        var textures = Game.Settings.MainAtlasTextures;
        // The main set gets full capacity because it also receives every occupant when
        // multithreading is off.
        _pass = new RenderPasses(world, textures, 1f);
        _passes = new RenderPasses[renderThreadCount];
        for (int j = 0; j < _passes.Length; j++)
        {
            // Each thread set gets ceil(GridCount / 8) base entries; with GridCount 5000 that is
            // 625 billboards, 1250 flat entries and 1875 combined entries.
            _passes[j] = new RenderPasses(world, textures, 1f / _passes.Length);
        }
    }

    /// <summary>
    /// Releases the GPU buffers that Init created; every array and pass is dereferenced directly,
    /// so this must only run after Init.
    /// </summary>
    public static void Destroy()
    {
        foreach (var groundPass in _threadGroundPass)
        {
            groundPass.Cleanup();
        }

        _groundPass.Cleanup();

        _pass.Cleanup();

        foreach (var renderPasses in _passes)
        {
            renderPasses.Cleanup();
        }

        _indexBuffer.Dispose();
    }

    /// <summary>
    /// Per-instance record copied as-is into a ComputeBuffer, so its field order and sizes form the
    /// layout the shaders read through _Data: 12 + 8 + 16 + 4 + 4 * 4 + 8 = 64 bytes, including
    /// Unused. Adding, removing or reordering fields changes the stride computed in RenderPass, and
    /// the shader-side struct has to change with it.
    /// </summary>
    public struct BillboardData
    {
        public Vector3 Position;
        public Vector2 Scale;
        /// <summary>
        /// Flipping a sprite swaps the x and y components of this rectangle in AddSprite,
        /// AddSpriteMainThread and DisplayOccupant.
        /// </summary>
        public Vector4 UVRect;
        public uint TextureIndex;
        /// <summary>
        /// Per-channel tint where 127 is the neutral value produced by CreateRGBOffset; the alpha
        /// byte carries opacity (the dither value times 255).
        /// </summary>
        public Color32 RGBOffset;
        /// <summary>
        /// Packs the entity: r holds the low byte of the ID, g the next byte and b the entity type;
        /// alpha is 255 only when the instance is meant to be selectable.
        /// </summary>
        public Color32 IDColor;
        /// <summary>
        /// An alpha of 255 turns the outline on for this instance and 0 leaves it off.
        /// </summary>
        public Color32 OutlineColor;
        public Color32 SkinColor;
        public Vector2 Unused;
    }

    /// <summary>
    /// Fixed-capacity instance list plus its GPU buffer and draw settings. Callers append at
    /// Data[Count++], and the matching Render*Pass method uploads the first Count entries, draws
    /// them and resets Count to zero. Capacity is fixed in the constructor, so appending past it
    /// throws IndexOutOfRangeException.
    /// </summary>
    public class RenderPass
    {
        public          Material              Material;
        public          ShadowCastingMode     CastingMode;
        public          bool                  ReceiveShadow;
        public          int                   Layer;
        /// <summary>
        /// Number of valid entries this frame; entries at and beyond Count still hold data written
        /// in earlier frames.
        /// </summary>
        public          int                   Count;
        public          BillboardData[]       Data;
        public          ComputeBuffer       DataBuffer;
        public          MaterialPropertyBlock MaterialPropertyBlock;
        /// <summary>
        /// When true, AddSprite and AddSpriteMainThread place the sprite at the given position
        /// without subtracting its pivot; both flat passes set it.
        /// </summary>
        public          bool                  IgnorePivotOffset;
        public          bool                  HorizontalScale;

        public unsafe RenderPass(
            Material material,
            Texture texture,
            ShadowCastingMode castingMode,
            bool receiveShadow,
            int count,
            bool ignorePivotOffset,
            bool horizontalScale,
            int layer)
        {
            Material = material;
            CastingMode = castingMode;
            ReceiveShadow = receiveShadow;

            Data = new BillboardData[count];
            // sizeof on a struct needs an unsafe context; the ComputeBuffer stride must equal the
            // managed struct size so SetData copies entries one-to-one.
            int stride = sizeof(BillboardData);
            DataBuffer = new ComputeBuffer(count, stride);

            // Each pass owns its own property block, so binding this pass's buffer to _Data does
            // not affect other passes that share the material.
            MaterialPropertyBlock = new MaterialPropertyBlock();
            MaterialPropertyBlock.SetTexture(_MainTex, texture);
            IgnorePivotOffset = ignorePivotOffset;
            HorizontalScale = horizontalScale;
            Layer = layer;
        }

        /// <summary>
        /// Used for CombinedPass and WorkerPass. Their draw methods take material, shadow mode and
        /// layer from Game.Settings, so the null material, default casting mode and layer 0 stored
        /// here are never used for those draws.
        /// </summary>
        public RenderPass(Texture texture, int count) : this(null, texture, default, false, count, false, false, 0)
        {
        }

        public void Cleanup()
        {
            DataBuffer.Dispose();
        }
    }

    /// <summary>
    /// Positions of enabled ground cells plus their blend weights; the k-th position pairs with
    /// Blends[k * typeCount] up to Blends[k * typeCount + typeCount - 1], where typeCount =
    /// Fields.Length - 1.
    /// </summary>
    public class GroundPass
    {
        public        int                   PositionCount;
        public        Vector2[]             Positions;
        public        Vector4[]             Blends;
        public        int                   BlendCount;
        public        ComputeBuffer         PositionBuffer;
        public        ComputeBuffer         BlendBuffer;
        public        MaterialPropertyBlock MaterialPropertyBlock;

        public unsafe GroundPass(Material material, Texture2DArray texture, int count)
        {
            // Every ground pass shares the floor material, so each constructor call assigns the
            // same texture array to it again.
            material.SetTexture("_MainTextures", texture);
            Positions = new Vector2[count];
            // count * Fields.Length - 1 is at least count * (Fields.Length - 1) for any count of 1
            // or more, enough for one weight per non-first field type per cell.
            Blends = new Vector4[count * Game.Settings.Fields.Length - 1];
            // Buffer strides are sizeof(Vector2) = 8 and sizeof(Vector4) = 16 bytes, matching the
            // array element types that SetData copies.
            PositionBuffer = new ComputeBuffer(Positions.Length, sizeof(Vector2));
            BlendBuffer = new ComputeBuffer(Blends.Length, sizeof(Vector4));
            MaterialPropertyBlock = new MaterialPropertyBlock();
        }

        public void Cleanup()
        {
            PositionBuffer.Dispose();
            BlendBuffer.Dispose();
        }
    }

    /// <summary>
    /// A struct holding six class references: copies share the same RenderPass objects, so
    /// appending through a copy, as the pass parameters below do, still fills the original arrays
    /// and counters.
    /// </summary>
    public struct RenderPasses
    {
        public RenderPass PlainPass;
        public RenderPass PlainPassID;
        public RenderPass BillboardPass;
        public RenderPass BillboardPassID;
        public RenderPass CombinedPass;
        public RenderPass WorkerPass;

        public RenderPasses(World world, Texture mainAtlas, float countMultiplier)
        {
            // maxEntries = ceil(GridCount * countMultiplier); for example, GridCount 5000 with 1/8
            // gives 625.
            int maxEntries = Mathf.CeilToInt(world.GridCount * countMultiplier);
            // Flat sprites: doubled capacity, shadows received, flat ground layer and pivot
            // ignored.
            PlainPass = new RenderPass(Game.Settings.PlainMaterial, mainAtlas, default, true, maxEntries * 2, true,
                true, _FlatGroundLayer);
            // Flat sprites drawn again into the ID layer for picking, with the same capacity and
            // pivot rule.
            PlainPassID = new RenderPass(Game.Settings.IDMaterialHorizontal, mainAtlas, default, false, maxEntries * 2,
                true, true, _IDLayer);
            // Upright billboards with pivot applied on the default layer; BillboardPassID mirrors
            // them into the ID layer.
            BillboardPass = new RenderPass(Game.Settings.BillboardMaterial, mainAtlas, default, false, maxEntries, false,
                false, 0);
            BillboardPassID = new RenderPass(Game.Settings.IDMaterial, mainAtlas, default, false, maxEntries, false,
                false, _IDLayer);
            // Triple capacity; these two passes are drawn three times each (color, shadow, ID) by
            // their own methods.
            CombinedPass = new RenderPass(mainAtlas, maxEntries * 3);
            WorkerPass = new RenderPass(mainAtlas, maxEntries * 3);
        }

        public void Cleanup()
        {
            PlainPass.Cleanup();
            PlainPassID.Cleanup();
            BillboardPass.Cleanup();
            BillboardPassID.Cleanup();
            CombinedPass.Cleanup();
            WorkerPass.Cleanup();
        }
    }

    /// <summary>
    /// Used as a concurrent set whose byte values are ignored. AddSprite may run on batch threads,
    /// so sprites needing Init are gathered here and initialized by Render on its own thread after
    /// all batches have joined.
    /// </summary>
    private static ConcurrentDictionary<SpriteData, byte> _uninitializedSprites;
    /// <summary>
    /// True from Init until the end of the first Render; gates buffer uploads when
    /// OnlySendDataInFirstFrame is set.
    /// </summary>
    private static bool                                   _firstFrame;
    /// <summary>
    /// Culling rectangle in grid cells, clamped to the grid. The grid loops treat MinX and MinY as
    /// inclusive and MaxX and MaxY as exclusive, while InCameraFrustrum treats the maxima as
    /// inclusive.
    /// </summary>
    private static int                                    MinX;
    private static int                                    MaxX;
    private static int                                    MinY;
    private static int                                    MaxY;
    /// <summary>
    /// The lower Y bound before clamping, so it can go below zero; the near-camera fade in
    /// RenderSingleOccupant measures rows from it.
    /// </summary>
    private static int                                    RealY;
    /// <summary>
    /// Number of columns in the rectangle (MaxX - MinX), which RenderGrid splits across ground
    /// threads.
    /// </summary>
    private static int                                    rowCount;

    /// <summary>
    /// Call once per frame after Init. Every pass is filled and drained within this call, so only
    /// GPU buffer contents carry over between frames.
    /// </summary>
    public static void Render(World world)
    {
        // A hidden UI or the debug flag turns off outlines, tool overlays and debug gizmos for
        // this frame.
        bool debugHideInteractions = Game.Data.DebugData.HideInteractions ||
                                     Game.SceneReferences.UIRoot.UIHidden;

        Shader.SetGlobalFloat(_MidMapBias, -0.5f);


        // Outline width grows with zoom as (1 + Zoom) * 7; for example, Zoom 0.5 gives 10.5 before
        // quality scaling. It is zero while interactions are hidden.
        float outlineSize = debugHideInteractions ? 0f : (1f + Game.Data.World.CameraMovement.Zoom) * 7f;

        // Texture quality scales the outline: Low 0.25, Medium 0.5, High or any other value 1. The
        // 10.5 from above becomes 5.25 on Medium.
        float scale = 1f;
        var qualityLevel = Game.Settings.ActiveTextureQuality;
        switch (qualityLevel)
        {
            case ETextureQuality.Low:
                scale = 0.25f;
                break;
            case ETextureQuality.Medium:
                scale = 0.5f;
                break;
            case ETextureQuality.High:
                scale = 1f;
                break;
        }

        outlineSize *= scale;

        Shader.SetGlobalFloat(_OutlineSize, outlineSize);

        // Camera pitch in degrees maps linearly onto 0 to π/2, and Mathf.Lerp clamps t, so 45
        // degrees gives π/4 with cos = sin ≈ 0.707. eulerAngles.x lies in [0, 360), so any pitch
        // above 90 clamps to π/2.
        float xAngle = Game.SceneReferences.Camera.transform.rotation.eulerAngles.x;
        float fadeAngle = Mathf.Lerp(0, Mathf.PI / 2, xAngle / 90f);
        Shader.SetGlobalFloat(_BillboardCosAngle, Mathf.Cos(fadeAngle));
        Shader.SetGlobalFloat(_BillboardSinAngle, Mathf.Sin(fadeAngle));

        // Must come first: RenderGrid, RenderOccupants and InCameraFrustrum read the bounds it
        // writes.
        CalculateFrustumCullingRectangle(world);

        // Fill phase: ground cells, occupants, then workers. The first two may run on the thread
        // pool, but each call returns only after all of its batches finish.
        RenderGrid(world);

        RenderOccupants(world);

        RenderWorkers(world);

        if (!debugHideInteractions)
        {
            RenderPlayerInteraction(world);
            RenderDebugInfo(world);
        }

        // Runs after every batch has joined, so no thread is still adding to the set. Sprites
        // queued by AddSprite were skipped this frame and become drawable from the next one.
        if (_uninitializedSprites.Count > 0)
        {
            foreach (var sprite in _uninitializedSprites.Keys)
            {
                sprite.Init();
            }

            _uninitializedSprites.Clear();
        }

        // Draw phase. Each call returns early when its pass is empty: with multithreading the main
        // ground pass stays empty, and without it only the main ground pass is filled.
        RenderGroundPass(_groundPass);

        for (int i = 0; i < _threadGroundPass.Length; i++)
        {
            RenderGroundPass(_threadGroundPass[i]);
        }

        // The main set holds workers, overlays, gizmos and single-threaded occupants; the thread
        // sets hold only occupants from batches.
        RenderAllPasses(_pass);

        for (int i = 0; i < _passes.Length; i++)
        {
            RenderAllPasses(_passes[i]);
        }


        // Cleared last so every pass drawn in the first frame uploads its data.
        _firstFrame = false;
    }

    /// <summary>
    /// Draw order within one set is fixed: flat, flat ID, billboard, billboard ID, workers, then
    /// combined. Each call resets its own pass count after drawing.
    /// </summary>
    private static void RenderAllPasses(RenderPasses pass)
    {
        RenderSinglePass(pass.PlainPass);

        RenderSinglePass(pass.PlainPassID);

        RenderSinglePass(pass.BillboardPass);

        RenderSinglePass(pass.BillboardPassID);

        RenderWorkerPass(pass.WorkerPass);

        RenderCombinedPass(pass.CombinedPass);
    }

    /// <summary>
    /// Casts a camera ray through a viewport point and returns a point along it as the ground
    /// position for that corner of the screen.
    /// </summary>
    private static Vector3 GridPointFromViewPort(World world, Camera camera, float x, float y)
    {
        var ray = camera.ViewportPointToRay(new Vector3(x, y, 0));
        var worldMaxHeight = ray.origin.z - world.GridHeight;
        // When origin and direction lie on opposite sides of zero in y, the ray heads toward the y
        // = 0 plane and the distance is -origin.y / direction.y; origin y 10 with direction y -0.5
        // gives 20. Otherwise the distance comes from the z components and GridHeight.
        float dist = ray.origin.y > 0f == ray.direction.y > 0f
            ? -(worldMaxHeight / ray.direction.z)
            : -(ray.origin.y / ray.direction.y);

        // A zero direction component makes the division infinite; such a distance falls back to
        // 1000 units so GetPoint still returns a finite point.
        if (float.IsNegativeInfinity(dist) || float.IsInfinity(dist))
        {
            dist = 1000f;
        }

        return ray.GetPoint(dist);
    }

    private static int _gridThreadLineCount;


    /// <summary>
    /// Tests a cell against the culling rectangle scaled by a factor: lower bounds are divided by
    /// prozentualAddition and upper bounds multiplied by it, then floored. With 1.5, MinX 20 and
    /// MaxX 40, X passes from 13 to 60 inclusive. The default of 1 gives the plain rectangle with
    /// both ends inclusive.
    /// </summary>
    public static bool InCameraFrustrum(GridPosition position, float prozentualAddition = 1f)
    {
        float mult = 1f / prozentualAddition;

        return position.X >= Mathf.FloorToInt(MinX * mult) && position.X <= Mathf.FloorToInt(MaxX * prozentualAddition) &&
               position.Y >= Mathf.FloorToInt(MinY * mult) &&
               position.Y <= Mathf.FloorToInt(MaxY * prozentualAddition);
    }

    /// <summary>
    /// Derives the visible cell rectangle from the ground footprint of the view. When Zoom is above
    /// 1, the four corners stay at the grid's own corners, so the whole grid counts as visible.
    /// </summary>
    private static void CalculateFrustumCullingRectangle(World world)
    {
        var camera = Game.SceneReferences.Camera;

        var min = new Vector3(0, 0, 0);
        var max = new Vector3(world.GridWidth, 0, 0);
        var maxZ = new Vector3(0, 0, world.GridHeight);
        var minZ = new Vector3(world.GridWidth, 0, world.GridHeight);
        // At Zoom 1 or below, the four viewport corners are projected to the ground and pushed one
        // cell outward. Whatever their names, min and max hold the bottom-left and bottom-right
        // corners, and maxZ and minZ the top-left and top-right.
        if (world.CameraMovement.Zoom <= 1)
        {
            min = GridPointFromViewPort(world, camera, 0, 0) + new Vector3(-1, 0, -1);
            max = GridPointFromViewPort(world, camera, 1, 0) + new Vector3(1, 0, -1);
            maxZ = GridPointFromViewPort(world, camera, 0, 1) + new Vector3(-1, 0, 1);
            minZ = GridPointFromViewPort(world, camera, 1, 1) + new Vector3(1, 0, 1);
        }

        // The top edge slides along the left and right sides to the nearest whole row in [0,
        // GridHeight]. Because InverseLerp clamps to [0, 1], the corners never move past the
        // projected ones. With the bottom at z 10, the top at z 70 and a 50-row grid, t = 40 / 60
        // ≈ 0.67.
        int roundedMaxZ = Mathf.Clamp(Mathf.RoundToInt(maxZ.z), 0, world.GridHeight);
        float maxInterpolationAmount = Mathf.InverseLerp(min.z, maxZ.z, roundedMaxZ);
        maxZ = Vector3.Lerp(min, maxZ, maxInterpolationAmount);
        minZ = Vector3.Lerp(max, minZ, maxInterpolationAmount);

        // Same for the bottom edge, measured against the already-moved top corners; a bottom at z
        // -4 rounds to row 0, and the bottom corners move up to it.
        uint roundedMinZ = (uint)Mathf.Clamp(Mathf.RoundToInt(min.z), 0, world.GridHeight);
        float minInterpolationAmount = Mathf.InverseLerp(min.z, maxZ.z, roundedMinZ);
        min = Vector3.Lerp(min, maxZ, minInterpolationAmount);
        max = Vector3.Lerp(max, minZ, minInterpolationAmount);

        // The X range comes only from the two top corners and the Y range from the bottom and top;
        // each is padded by 5 cells and clamped to the grid.
        MinX = Mathf.Clamp(Mathf.RoundToInt(maxZ.x - 5), 0, world.GridWidth);
        MaxX = Mathf.Clamp(Mathf.RoundToInt(minZ.x + 5), 0, world.GridWidth);
        MinY = Mathf.Clamp(Mathf.RoundToInt(min.z - 5), 0, world.GridHeight);
        // Kept unclamped so the fade band follows the camera even when the view's lower edge lies
        // below row 0.
        RealY = Mathf.RoundToInt(min.z - 5);
        MaxY = Mathf.Clamp(Mathf.RoundToInt(maxZ.z + 5), 0, world.GridHeight);

        rowCount = MaxX - MinX;
    }

    /// <summary>
    /// Per-thread argument objects, created in Init and reused by both RenderGrid and
    /// RenderOccupants; only World and Index are read.
    /// </summary>
    public static GridBatchContext[] _renderGridBatchContexts;
    /// <summary>
    /// The delegate is stored once in a static field, so each QueueUserWorkItem call reuses the
    /// same instance instead of converting the method group again.
    /// </summary>
    public static WaitCallback RenderGridBatchAction = RenderGridBatch;

    /// <summary>
    /// Counts batch calls that have not finished yet; each batch decrements it in a finally block,
    /// and the caller spins until it reaches zero. volatile makes the spin loop re-read it on every
    /// iteration.
    /// </summary>
    private static volatile int activeThreads;

    /// <summary>
    /// Fills the ground passes with the enabled cells inside the culling rectangle, either in one
    /// batch or in eight column slices.
    /// </summary>
    private static void RenderGrid(World world)
    {
        // Single-threaded: one batch covers every visible column, written into the full-size main
        // ground pass.
        if (!Game.Settings.MultiThreadedRendering)
        {
            _gridThreadLineCount = rowCount;
            // RenderGridBatch always writes to _threadGroundPass[context.Index], so the main pass
            // is put into slot 0 for this call and the thread pass is put back afterwards.
            var pass02 = _threadGroundPass[0];
            _threadGroundPass[0] = _groundPass;
            RenderGridBatch(_renderGridBatchContexts[0]);
            _threadGroundPass[0] = pass02;
            return;
        }

        activeThreads = _threadGroundPass.Length;
        // Column slices are ceil(rowCount / 8) wide. With 50 columns each slice is 7 wide and the
        // last covers only MinX + 49; with 10 columns slices are 2 wide and threads 5 to 7 get no
        // columns.
        _gridThreadLineCount = Mathf.CeilToInt((float)rowCount / activeThreads);
        // Slices 0 to 6 go to the thread pool and slice 7 runs on the calling thread, so it works
        // instead of only waiting.
        for (int i = 0; i < _threadGroundPass.Length - 1; i++)
        {
            ThreadPool.QueueUserWorkItem(RenderGridBatchAction, _renderGridBatchContexts[i]);
        }

        RenderGridBatch(_renderGridBatchContexts[_threadGroundPass.Length - 1]);

        // Busy-waits until every batch has decremented the counter; the upload in RenderGroundPass
        // must not start while a thread is still appending.
        do
        {
        } while (activeThreads > 0);
    }

    /// <summary>
    /// Fills one ground pass with the enabled cells of a column range, reading cells and blend
    /// weights through raw pointers. The pointer steps assume fields are stored column by column,
    /// cell (x, y) at index x * GridHeight + y.
    /// </summary>
    private static unsafe void RenderGridBatch(object contextObject)
    {
        try
        {
            var context = (GridBatchContext)contextObject;
            var world = context.World;
            // The range is [start, lineEnd); when start is already at or past MaxX, the loop body
            // never runs.
            int start = MinX + context.Index * _gridThreadLineCount;
            int lineEnd = Mathf.Min(start + _gridThreadLineCount, MaxX);
            var pass = _threadGroundPass[context.Index];
            var field = world.Field(start, MinY);
            int stride = world.GridHeight;
            int typeCount = Game.Settings.Fields.Length - 1;
            // Blend weights follow the same column-major order with typeCount values per cell; for
            // GridHeight 50 and typeCount 3, cell (2, 10) starts at (2 * 50 + 10) * 3 = 330.
            var blend = &world.FieldTypeWeights[(start * world.GridHeight + MinY) * typeCount];
            int heightStride = world.GridHeight * typeCount;
            for (int x = start; x < lineEnd; x++)
            {
                // The inner pointers restart at row MinY of the current column for each x.
                var fieldPtr = field;
                var blendPtr = blend;
                for (int y = MinY; y < MaxY; y++)
                {
                    // Disabled cells are skipped, but both pointers still advance below, which
                    // keeps cells and weights aligned.
                    if (fieldPtr->Enabled)
                    {
                        // Positions and Blends grow in lockstep, so position k always owns the
                        // k-th group of typeCount weights.
                        pass.Positions[pass.PositionCount++] = new Vector2(x, y);
                        for (int i = 0; i < typeCount; i++)
                        {
                            pass.Blends[pass.BlendCount++] = blendPtr[i];
                        }
                    }

                    fieldPtr++;
                    blendPtr += typeCount;
                }

                // Advances one full column, GridHeight cells and GridHeight * typeCount weights,
                // however many rows between MinY and MaxY were visited.
                field += stride;
                blend += heightStride;
            }
        }
        finally
        {
            // Decrementing in finally keeps RenderGrid's wait from spinning forever if a batch
            // throws.
            Interlocked.Decrement(ref activeThreads);
        }
    }
    /// <summary>
    /// Argument passed through ThreadPool's object parameter; Index selects the column slice, the
    /// occupant slice and the pass arrays the batch may write.
    /// </summary>
    public class GridBatchContext
    {
        public World World;
        public int Index;
    }

    public static WaitCallback RenderOccupantBatchAction = RenderOccupantBatch;

    /// <summary>
    /// Occupants per batch slice, written by RenderOccupants before any batch starts.
    /// </summary>
    private static int _occupantBatchCount;

    /// <summary>
    /// Appends every occupant's sprites, either to the main set on this thread or to the eight
    /// thread sets in contiguous slices of the occupant arrays.
    /// </summary>
    private static unsafe void RenderOccupants(World world)
    {
        if (!Game.Settings.MultiThreadedRendering)
        {
            // Single-threaded path: RenderSingleOccupant is called for every occupant into _pass.
            // Unlike the batch path, this loop does not test InCameraFrustrum.
            var iter = WorldIterators.AllOccupants(world);
            // Scratch record reused across occupants; DisplayOccupant overwrites position, scale,
            // UVs and alphas for each entry it emits.
            BillboardData args = default;
            double time = world.Time.Time;
            while (iter.Next())
            {
                RenderSingleOccupant(world, iter.Current.Hot, iter.Current.Cold,_pass, time, ref args);
            }

            return;
        }

        // Slice size is ceil(Count / 8), so 1000 occupants give 125 per batch. The last slices may
        // be short or empty, since lineEnd is capped at Count.
        _occupantBatchCount = Mathf.CeilToInt((float)world.FieldOccupants.Count / _passes.Length);
        // The counter is reset before any batch starts, so a value left over from RenderGrid's
        // single-threaded path does not matter.
        activeThreads = _passes.Length;
        for (int i = 0; i < _passes.Length - 1; i++)
        {
            ThreadPool.QueueUserWorkItem(RenderOccupantBatchAction, _renderGridBatchContexts[i]);
        }

        RenderOccupantBatch(_renderGridBatchContexts[_passes.Length - 1]);

        do
        {
        } while (activeThreads > 0);
    }

    /// <summary>
    /// Processes one contiguous slice of the occupant arrays, walking Hot and Cold in parallel so
    /// both pointers always refer to the same occupant.
    /// </summary>
    private static unsafe void RenderOccupantBatch(object c)
    {
        try
        {
            var context = (GridBatchContext)c;
            int start = context.Index * _occupantBatchCount;
            int lineEnd = Mathf.Min(start + _occupantBatchCount, context.World.FieldOccupants.Count);
            // Each batch appends only to its own pass set, so counters are never shared between
            // threads.
            var pass = _passes[context.Index];
            var occupants = &context.World.FieldOccupants.Hot[start];
            var cold = &context.World.FieldOccupants.Cold[start];
            double time = context.World.Time.Time;
            // One scratch record per batch, since records cannot be shared across threads.
            BillboardData args = default;
            for (int i = start; i < lineEnd; i++)
            {
                // Only occupants inside the plain culling rectangle are drawn; the pointers
                // advance either way.
                if (InCameraFrustrum(occupants->Position))
                {
                    RenderSingleOccupant(context.World, occupants, cold, pass, time, ref args);
                }

                occupants++;
                cold++;
            }
        }
        finally
        {
            Interlocked.Decrement(ref activeThreads);
        }
    }

    /// <summary>
    /// Appends one occupant's sprites and, when interactions are visible, its status icons to the
    /// given pass set. It can run on a batch thread; it then also reads worker skin colors and
    /// writes the occupant's own outline fields.
    /// </summary>
    private static unsafe void RenderSingleOccupant(World world, FieldOccupant_Hot* occupant, FieldOccupant_Cold* cold,
        RenderPasses pass, double time, ref BillboardData args)
    {
        //Occupant
        var pos = occupant->Position;

        // Settings are shared per occupant type; the per-instance variation comes from the seeded
        // random state below.
        var settings = occupant->Settings;
        // The random state is rebuilt from Seed with stream 5 every frame, so offset, scale, flip,
        // tint and animation offset stay the same between frames. The draws happen in a fixed
        // order, and the coin flip runs only when RandomFlip is set. Reordering or adding a draw
        // changes how existing occupants look.
        var rng = PCG.CreateState(unchecked((ulong)occupant->Seed), 5);
        var randomOffset = RandomUtil.AbsRange(ref rng, settings.RandomOffset);
        // Final scale is 1 plus the random amount, times the occupant's own Scale.
        float neededScale = 1 + RandomUtil.AbsRange(ref rng, settings.RandomScale);
        neededScale *= occupant->Scale;
        bool flip = settings.RandomFlip && PCG.CoinFlip(ref rng);

        var randomRGBOffset = RandomUtil.AbsRange(ref rng, settings.RandomRGBOffset);

        // Sprite anchor is the grid cell plus the random offset plus the settings pivot; grid Y
        // becomes world z.
        float x = pos.X + randomOffset.x + settings.SpritePivot.x;
        float z = pos.Y + randomOffset.y + settings.SpritePivot.y;
        float altitude = pos.Y;
        bool backToFront = true;
        float alpha = 1f;
        float cameraRotation = world.CameraMovement.CurrentRotation.eulerAngles.x;
        // Near-camera fade, applied only in Strategy mode at pitch below 30: rows below RealY +
        // 5.5 get alpha from 0 at RealY + 2.5 up to 0.5 at RealY + 5.5 along a squared curve. A
        // row at RealY + 4 gives fade 0.5 and alpha 0.5 * 0.25 = 0.125. Faded occupants are also
        // passed on as not selectable.
        if (world.CameraMovement.CameraMode == CameraMode.Strategy && RealY + 5.5f > altitude &&
            cameraRotation < 30)
        {
            float fade = Mathf.Clamp01(Mathf.InverseLerp(RealY + 2.5f, RealY + 5.5f, altitude));
            alpha = Mathf.Lerp(0f, 0.5f, fade * fade);
            backToFront = false;
        }

        // Each random tint component c becomes (c + 1) * 127, so 0 gives the neutral 127, -1 gives
        // 0 and 1 gives 254; alpha carries the fade.
        args.RGBOffset.r = (byte)((randomRGBOffset.x + 1) * 127);
        args.RGBOffset.g = (byte)((randomRGBOffset.y + 1) * 127);
        args.RGBOffset.b = (byte)((randomRGBOffset.z + 1) * 127);
        args.RGBOffset.a = (byte)(alpha * 255);
        args.OutlineColor = occupant->OutlineColor;
        // Cleared here; DisplayOccupant fills the skin color only for sprites that use the worker
        // shader.
        args.SkinColor = new Color32();

        bool isHover = occupant->ShowOutline;
        double animationTime = time;
        // Shifts this occupant's animation clock by Fraction * 10 seconds, so copies of the same
        // occupant type need not show the same frame at the same time.
        if (settings.HasRandomAnimationOffset)
        {
            animationTime = time + PCG.Fraction(ref rng) * 10;
        }

        var state = occupant->SpriteState;
        // Fallback skin tone; occupants with workers take the first assigned worker's skin color
        // instead.
        Color32 skinColor = new Color32(236, 193, 127, 255);
        if (cold->WorkerCount > 0 )
        {
            skinColor = world.Workers[cold->Workers[0]].SkinColor;
        }
        // world.Sprites + SpriteDataIndex is pointer arithmetic to the first entry of this
        // occupant's sprite chain.
        DisplayOccupant(pass, world.Sprites + occupant->SpriteDataIndex, x, z, neededScale, animationTime, state, flip, isHover,
            ref args, occupant->ID, occupant->RoadIndex, backToFront, skinColor);


        if (!Game.Data.DebugData.HideInteractions && !Game.SceneReferences.UIRoot.UIHidden)
        {
            // Icon anchor in world space, using the same random offset and pivot as the sprite
            // itself.
            var worldPosition =
                pos.ToWorldPosition + WorldUtil.ToWorldPosition(randomOffset + settings.SpritePivot);

            // The collection icon shows when the occupant is marked, or when a collection job is
            // taken on a cell that has no plot.
            if (cold->MarkedForCollection
                || (cold->CollectionJobTaken && world.Field(occupant->Position)->PlotID ==
                    FieldOccupantID.None))
            {
                var marked = Game.Settings.IconSettings.MarkedForCollectionIcon;
                AddSprite(pass.CombinedPass, marked, worldPosition + settings.NotificationPosition, 1, false,
                    CreateRGBOffset(alpha), args.OutlineColor, occupant->ID, backToFront, true, isHover);
            }


            // Road buildings under deconstruction get passive destruction markers on each
            // footprint cell, except in DestructionTool mode, where RenderPlayerInteraction draws
            // its own markers.
            if (occupant->Type == OccupantType.Building &&
                world.StateManager.GetCurrentMode() != InteractionMode.DestructionTool
                && settings.Building.HasFunction(BuildingFunction.Road) &&
                occupant->State == FieldOccupantState.Deconstruction)
            {
                foreach (var neighbor in WorldIterators.GridRect(world, pos, settings.Size))
                {
                    var color = Game.Settings.InteractionModeSettings.DestructionToolPassiveColor;
                    var sprite = Game.Settings.InteractionModeSettings.DestructionToolPassiveImage;
                    AddSpriteMainThread(pass.PlainPass, sprite,
                        neighbor.ToWorldPosition +
                        Vector3.up * Game.Settings.RenderLayerSettings.RoadDeconstructionSpriteYOffset, 1, false,
                        default, CreateSubtractRGBOffset(color), default);
                }
            }

            // Only the first error message counts: it picks the icon set, and the set's Type picks
            // the background flag.
            if (cold->ErrorCount > 0)
            {
                ErrorIconSet iconSet = Game.Settings.IconSettings.ErrorIcons[cold->ErrorMessages[0]];
                var icon = Game.Settings.IconSettings.ErrorFlags[(byte)iconSet.Type];
                var errorFlagPos = worldPosition + settings.NotificationPosition;
                // Buildings still under construction, gathering material, cleaning the site or
                // damaged use the construction notification position.
                if (settings.Building.ConstructionSettings != null)
                {
                    if (occupant->State == FieldOccupantState.Construction ||
                        occupant->State == FieldOccupantState.MaterialGather ||
                        occupant->State == FieldOccupantState.CleanConstructionSite ||
                        occupant->State == FieldOccupantState.Damaged)
                    {
                        errorFlagPos = worldPosition + settings.Building.ConstructionSettings.NotificationPosition;
                    }
                }

                // The background flag is drawn with an outline, and the error icon sits on top at
                // IconOffset without one.
                AddSprite(pass.CombinedPass, icon, errorFlagPos, 1, false, CreateRGBOffset(alpha), args.OutlineColor,
                    occupant->ID, backToFront, true, isHover);
                var flagIcon = Game.Settings.IconSettings.ErrorIcons[cold->ErrorMessages[0]].FlagIcon;
                var flagPos = errorFlagPos + Game.Settings.IconSettings.IconOffset;
                AddSprite(pass.CombinedPass, flagIcon, flagPos, 1, false, CreateRGBOffset(alpha), args.OutlineColor,
                    occupant->ID, backToFront, false, isHover);
            }
            // Marks every cell of the building's radius that is assigned to this building's plot,
            // on the flat pass.
            if (occupant->Type == OccupantType.Building            
                && occupant->Settings.Building.HasCustomizablePlot
                && cold->HasPlot)
            {
                var building = occupant;
                var circleIterator =
                    WorldIterators.GridCircle(world, occupant->Position, occupant->Settings.Size,
                        occupant->Settings.Building.Radius);

                foreach (var position in circleIterator)
                {
                    if (world.Field(position)->PlotID == building->ID)
                    {
                        AddSprite(pass.PlainPass,
                            building->Settings.Building.PlotGroundImage, position.ToWorldPosition +
                            Vector3.up * Game.Settings.RenderLayerSettings.PlotRadiusSpriteYOffset,
                            1,
                            false, CreateSubtractRGBOffset(Color.white), args.OutlineColor, occupant->ID, false, false, isHover);
                    }
                }
            }
        }

        // Outline and hover flags are cleared after drawing, so they show only when some other
        // code sets them again before the next Render.
        occupant->OutlineColor = new Color32(255, 255, 255, 255);
        occupant->ShowOutline = false;
    }

    /// <summary>
    /// Appends every visible worker, its carried resource and its speech bubble to the main set;
    /// this always runs on the calling thread.
    /// </summary>
    private static void RenderWorkers(World world)
    {
        Color32 normalOutline = new(255, 255, 255, 255);
        Color32 highlightedOutline = new(127, 127, 127, 255);
        foreach (var worker in world.Workers.Values)
        {
            // Seeded from the worker ID and passed on to RenderSpeechBubbles.
            var rng = PCG.CreateState(unchecked((ulong)worker.ID.ID), 5);
            if (worker.Hidden)
            {
                continue;
            }

            var animation = WorkerSystem.GetAnimation(worker);
            var variant   = animation.Variants[worker.AnimationVariantIndex];
            var sprite    = variant.FrameVariants[worker.FrameVariantIndex].Frames[worker.FrameIndex];
            var flip      = worker.AnimationFlipped && variant.DisableMirror == false;

            var pos    = new Vector3(worker.Position.x, 0, worker.Position.y);
            var idColor = worker.ID.ToEntityID.ToColor();

            // A worker is highlighted when hovered, selected, or when its employer is selected;
            // only the outline alpha changes.
            bool highlighted = world.Input.HoverEntity == worker.ID ||
                               world.Input.SelectedEntity == worker.ID;
            highlighted |= world.Input.SelectedEntity == worker.Employer;
            normalOutline.a = (byte)(highlighted ? 255 : 0);

            var skinColour = (Color32)worker.SkinColor;

            // highlightedOutline (127, 127, 127, 255) is passed as the RGB offset, which is the
            // neutral tint at full opacity.
            AddSpriteMainThread(
                _pass.WorkerPass,
                sprite,
                pos,
                scale: 1,
                flip: flip,
                outlineColor: normalOutline,
                hsvOffset: highlightedOutline,
                idColor: idColor,
                skinColor: skinColour);

            // The carried resource hangs above and in front of the worker, but not while the
            // worker waits for a doctor.
            if (worker.CarryAmount > 0 && !worker.WaitingForDoctor)
            {
                var carrySprite = worker.CarryingResource.Setting.Image;

                var carryResourcePos = pos + Vector3.up *
                    Game.Settings.RenderLayerSettings.WorkerCarryResourceYOffset + Vector3.forward * Game.Settings.RenderLayerSettings.WorkerCarryResourceZOffset;

                // While eating, the item bobs between 0 and WorkerEatingAnimationHeight using
                // Mathf.PingPong over Time.time, Unity's clock rather than world time, and the z
                // offset is negated.
                if (worker.IsEating)
                {
                     var yOffset = Mathf.PingPong(Time.time * Game.Settings.RenderLayerSettings.WorkerEatingAnimationSpeed, Game.Settings.RenderLayerSettings.WorkerEatingAnimationHeight);
                     carryResourcePos = pos + Vector3.up *
                         (Game.Settings.RenderLayerSettings.WorkerEatingYOffset + yOffset) - Vector3.forward * Game.Settings.RenderLayerSettings.WorkerCarryResourceZOffset;
                }     

                AddSpriteMainThread(_pass.CombinedPass, carrySprite, carryResourcePos,
                    Game.Settings.RenderLayerSettings.WorkerCarryResourceScale);
            }


            RenderSpeechBubbles(world, worker, pos, idColor, rng);
        }
    }

    /// <summary>
    /// Picks one bubble type per worker by priority, then shows it on timers stored on the worker,
    /// so showing a bubble changes the worker's state.
    /// </summary>
    private static void RenderSpeechBubbles(World world, Worker worker, Vector3 workerPosition, Color32 idColor, PCG.State rng)
    {
        var iconSettings = Game.Settings.IconSettings;
        var type = ESpeechBubbleType.None;
        // Dead workers show nothing, and their timers are left untouched.
        if (worker.IsDead)
        {
            return;
        }
        // Later checks overwrite earlier ones: idle, then unmet needs (the last unmet need in
        // iteration order wins), homeless, hungry at 1, starving at 2 or more, and poison last.
        if (WorkerSystem.IsIdle(worker))
        {
            type = ESpeechBubbleType.Idle;
        }

        var needs = WorldUtil.GetCurrentNeedDictionary(world);
        if (needs != null)
        {
            foreach (var need in needs)
            {
                if (!WorkerSystem.IsNeedFulfilled(world, worker, need.Key, need.Value.ThresholdToFulfill))
                {
                    switch (need.Key)
                    {
                        case NeedType.FoodQuality:
                            type = ESpeechBubbleType.FoodQuality;
                            break;
                        case NeedType.FoodVariety:
                            type = ESpeechBubbleType.FoodVariety;
                            break;
                        case NeedType.HousingQuality:
                            type = ESpeechBubbleType.HousingQuality;
                            break;
                    }
                }
            }
        }

        if (worker.IsHomeless)
        {
            type = ESpeechBubbleType.Homeless;
        }

        if (worker.Hunger == 1)
        {
            type = ESpeechBubbleType.Hungry;
        }

        if (worker.Hunger >= 2)
        {
            type = ESpeechBubbleType.Starving;
        }

        if (worker.Poison >= 2)
        {
            type = ESpeechBubbleType.BadlyPoisoned;
        }
        else if (worker.Poison >= 1)
        {
            type = ESpeechBubbleType.Poisoned;
        }


        // Happy is the fallback, so from here on type is never None.
        if (type == ESpeechBubbleType.None)
        {
            type = ESpeechBubbleType.Happy;
        }

        //World time
        var worldTime = world.Time.Time;
        var startDelay = Game.Settings.StartTime;
        // Bubble scale follows a curve over the camera zoom.
        var s = iconSettings.SpeechBubbleScaleOverZoom.Evaluate(world.CameraMovement.Zoom);

        if (type != ESpeechBubbleType.None)
        {
            var bubble = Game.Settings.IconSettings.BubbleIcons[(int)type];
            // AlwaysShow types are drawn every frame. Their timers are pinned to now, so a switch
            // to a timed type passes the cooldown check on the next frame.
            if (bubble.AlwaysShow)
            {
                AddSpriteMainThread(_pass.CombinedPass, bubble.Background,
                    workerPosition + iconSettings.SpeechBubbleBackgroundOffset, s, false, Color.clear,
                    CreateSubtractRGBOffset(bubble.BackgroundColor), idColor);

                AddSpriteMainThread(_pass.CombinedPass, bubble.Icon,
                    workerPosition + iconSettings.SpeechBubbleIconOffset, s, false, Color.clear,
                    CreateSubtractRGBOffset(bubble.ForegroundColor), idColor);

                worker.CurrentSpeechBubble = type;
                worker.LastSpeechBubbleDisplayTime = world.Time.Time;
                worker.NextPossibleSpeechBubbleTime = world.Time.Time;
            }
            else if (worldTime - startDelay >= worker.InitialSpeechBubbleDelay &&
                     (worldTime >= worker.NextPossibleSpeechBubbleTime
                      || (worker.CurrentSpeechBubble != type
                          && !(worker.CurrentSpeechBubble == ESpeechBubbleType.Idle)
                          && !(type == ESpeechBubbleType.Happy))))
            {
                // Reached once InitialSpeechBubbleDelay has passed since StartTime, and either the
                // cooldown has expired or the type changed (unless the current bubble is Idle or
                // the new type is Happy). The timers restart here.
                worker.LastSpeechBubbleDisplayTime = world.Time.Time;
                // The next allowed display time is drawn from the bubble's ShowInterval using
                // Unity's global random generator, unlike the seeded state used for occupants.
                worker.NextPossibleSpeechBubbleTime =
                    world.Time.Time + UnityEngine.Random.Range(bubble.ShowInterval.Min, bubble.ShowInterval.Max);
                worker.CurrentSpeechBubble = type;

                // Nothing is drawn during the first 5 seconds of world time, though the timers
                // above still advance.
                if (worldTime > 5)
                {
                    AddSpriteMainThread(_pass.CombinedPass, bubble.Background,
                        workerPosition + iconSettings.SpeechBubbleBackgroundOffset, s, false, Color.clear,
                        CreateSubtractRGBOffset(bubble.BackgroundColor), idColor);
                    AddSpriteMainThread(_pass.CombinedPass, bubble.Icon,
                        workerPosition + iconSettings.SpeechBubbleIconOffset, s, false, (Color32)Color.clear,
                        CreateSubtractRGBOffset(bubble.ForegroundColor), idColor);
                }
            }
        }
        else
        {
            if (worldTime >= worker.NextPossibleSpeechBubbleTime)
            {
                worker.CurrentSpeechBubble = ESpeechBubbleType.None;
            }
        }

        // Keeps a timed bubble visible for ShowDuration after it last started, as long as the
        // chosen type still matches it.
        if (worker.CurrentSpeechBubble != ESpeechBubbleType.None)
        {
            var bubble = Game.Settings.IconSettings.BubbleIcons[(int)worker.CurrentSpeechBubble];
            if (!bubble.AlwaysShow
                && type == worker.CurrentSpeechBubble
                && worldTime - worker.LastSpeechBubbleDisplayTime < bubble.ShowDuration
                && worldTime > 5)
            {
                AddSpriteMainThread(_pass.CombinedPass, bubble.Background,
                    workerPosition + iconSettings.SpeechBubbleBackgroundOffset, s, false, Color.clear,
                    CreateSubtractRGBOffset(bubble.BackgroundColor), idColor);

                AddSpriteMainThread(_pass.CombinedPass, bubble.Icon,
                    workerPosition + iconSettings.SpeechBubbleIconOffset, s, false, (Color32)Color.clear,
                    CreateSubtractRGBOffset(bubble.ForegroundColor), idColor);
            }
        }
    }

    /// <summary>
    /// Priority 3 maps to high, 2 to middle, 1 to low; 0 and any value above 3 get the default
    /// image.
    /// </summary>
    private static SpriteData GetPriorityImage(InteractionModeSettings mode, byte prio)
    {
        if (prio == 3)
            return mode.PriorityToolHighImage;
        if (prio == 2)
            return mode.PriorityToolMiddleImage;
        if (prio == 1)
            return mode.PriorityToolLowImage;
        return mode.PriorityToolDefaultImage;
    }
    /// <summary>
    /// Same mapping for colors; anything outside 1 to 3 gets PriorityToolDefaultColor.
    /// </summary>
    private static Color GetPriorityColor(InteractionModeSettings mode, byte prio)
    {
        if (prio == 3)
            return mode.PriorityStarHighColor;
        if (prio == 2)
            return mode.PriorityStarMiddleColor;
        if (prio == 1)
            return mode.PriorityStarLowColor;
        return mode.PriorityToolDefaultColor;
    }

    /// <summary>
    /// Draws overlays for the current interaction mode, almost all on _pass.PlainPass, on the
    /// calling thread. Plot overlays come first in every mode, and a mode not listed here throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static unsafe void RenderPlayerInteraction(World world)
    {
        var input = world.Input;
        var hoverPosition = input.Hover;
        var settings = Game.Settings.InteractionModeSettings;
        RenderPlotInteractions(world);
        switch (world.StateManager.GetCurrentMode())
        {
            case InteractionMode.PlaceBuilding:
            {
                if (!input.IsHovering)
                {
                    break;
                }

                var setting = input.SelectedBuildableOccupant;
                // Placement region: a neighbor mask around the mining occupant for
                // occupant-dependent buildings, otherwise the animal region's precomputed mask.
                bool[,] region = setting.RegionDependingOnOccupant()
                    ? WorldUtil.CreateNeighborMask(world, setting.Building.Mining.MiningOccupant)
                    : world.AnimalRegions[(int)setting.Region].Mask;
                // Scans the whole grid, not just the culling rectangle, and marks cells that are
                // disabled, blocked or outside the region; FullAnimal regions without occupant
                // dependence skip this.
                if (setting.RegionDependingOnOccupant() || setting.Region != AnimalRegionType.FullAnimal)
                {
                    // Walks Fields with x outer and y inner, matching the column-major layout that
                    // RenderGridBatch relies on.
                    var field = world.Fields;
                    for (int x = 0; x < world.GridWidth; x++)
                    {
                        for (int y = 0; y < world.GridHeight; y++)
                        {
                            if (!field->Enabled || field->Blocked || !region[x, y])
                            {
                                AddSpriteMainThread(
                                    _pass.PlainPass,
                                    settings.ZoneBlockedImage,
                                    new Vector3(x, Game.Settings.RenderLayerSettings.ZoneBlockedSpriteYOffset, y),
                                    1,
                                    false, default, CreateSubtractRGBOffset(settings.ZoneBlockedColor), default);
                            }

                            field++;
                        }
                    }
                }

                var size = setting.Size;
                foreach (var pos in WorldIterators.GridRect(world, hoverPosition, size))
                {
                    // Footprint color: free, else free for building placement (shown as occupied),
                    // else blocked.
                    var color = WorldUtil.IsFieldFree(world, pos, region)
                        ? settings.FieldFreeColor
                        : WorldUtil.IsFieldFreeForBuildingPlacement(world, pos, region)
                            ? settings.FieldOccupiedColor
                            : settings.FieldBlockedColor;
                    AddSpriteMainThread(
                        _pass.PlainPass,
                        settings.PlacementImage,
                        pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.BuildingPlacementSpriteYOffset,
                        1,
                        false, default, CreateSubtractRGBOffset(color), default);
                }

                if (setting.Type == OccupantType.Building && setting.Building.HasRadius())
                {
                    // Rect.Contains excludes the max edges, so with integer cells the area matches
                    // exactly the footprint cells.
                    var area = new Rect(input.Hover.ToVector2, size.ToVector2);
                    var circleIterator =
                        WorldIterators.GridCircle(world, input.Hover, setting.Size,
                            setting.Building.Radius);
                    foreach (var position in circleIterator)
                    {
                        RenderRadiusGroundSprites(world, position, setting, settings,
                            highlightObjects: true,
                            isOnBuilding: area.Contains(position.ToVector2));
                    }
                }

                // Ghost preview: dither 0.65 gives alpha 165, with no outline, no id, not
                // selectable, and animations at frame 0.
                DisplayOccupantMainThread(
                    world,
                    _pass,
                    setting,
                    hoverPosition,
                    Vector2.zero,
                    1f,
                    false,
                    dither: 0.65f,
                    EntityID.None);
                break;
            }

            case InteractionMode.Cheat_PaintGround:
            {
                if (!input.IsHovering)
                {
                    break;
                }

                // Highlights the paint brush rectangle slightly above ground.
                var size = input.PaintBrushSize;
                foreach (var pos in WorldIterators.GridRect(world, hoverPosition, size))
                {
                    AddSpriteMainThread(
                        _pass.PlainPass,
                        Game.Settings.InteractionModeSettings.PlacementImage,
                        pos.ToWorldPosition + Vector3.up * 0.02f,
                        1,
                        false,
                        default,
                        CreateSubtractRGBOffset(Color.white),
                        default);
                }

                break;
            }

            case InteractionMode.Cheat_PlaceWorker:
            {
                if (!input.IsHovering)
                {
                    break;
                }

                var size = new GridPosition(1, 1);
                foreach (var pos in WorldIterators.GridRect(world, hoverPosition, size))
                {
                    AddSpriteMainThread(
                        _pass.PlainPass,
                        Game.Settings.InteractionModeSettings.PlacementImage,
                        pos.ToWorldPosition + Vector3.up * 0.02f,
                        1,
                        false,
                        default,
                        CreateSubtractRGBOffset(Color.white),
                        default);
                }
                break;
            }

            case InteractionMode.Standard:
            {
                if (WorldUtil.GetFieldOccupant(world, input.SelectedEntity, out var selectedOccupant))
                {
                    {
                        foreach (var pos in WorldIterators.GridRect(world, selectedOccupant.Position,
                                     selectedOccupant.Settings.Size))
                        {
                            {
                                // Anti-aliasing off switches to the NoAA variant of the selection
                                // image; the same swap appears for the other tool images below.
                                SpriteData image = settings.SelectionImage;
                                if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                                {
                                    image = settings.SelectionImageNoAA;
                                }

                                AddSpriteMainThread(_pass.PlainPass, image, 
                                    pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.SelectedBuildingSpriteYOffset, 1f, false,
                                    default, CreateSubtractRGBOffset(settings.SelectionColor), default);
                                // A priority star is drawn on each footprint cell when the
                                // occupant uses priorities and has one set.
                                if (selectedOccupant.UsesPriority()
                                    && selectedOccupant.Cold->Priority > 0)
                                {
                                    var sprite = GetPriorityImage(
                                        settings, selectedOccupant.Cold->Priority);

                                    AddSpriteMainThread(_pass.PlainPass, sprite,
                                        pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.BuildingPriorityYOffset,
                                        1f, false, default,
                                        CreateSubtractRGBOffset(GetPriorityColor(settings, selectedOccupant.Cold->Priority)),
                                        default);
                                }
                            }
                        }

                        if (selectedOccupant.Settings.Type == OccupantType.Building
                            && selectedOccupant.Settings.Building.HasRadius())
                        {
                            var posi = selectedOccupant.Position;
                            Rect area = new Rect(posi.ToVector2,
                                selectedOccupant.Settings.Size.ToVector2);
                            var circleIterator = WorldIterators.GridCircle(world, selectedOccupant.Position,
                                selectedOccupant.Settings.Size, selectedOccupant.Settings.Building.Radius);
                            foreach (var position in circleIterator)
                            {
                                RenderRadiusGroundSprites(world, position, selectedOccupant.Settings,
                                    settings,
                                    highlightObjects: true,
                                    isOnBuilding:
                                    area.Contains(position.ToVector2));
                            }
                        }
                    }
                }

                // When the selection is not a worker, this ends the case.
                if (!WorldUtil.GetWorker(world, input.SelectedEntity, out var worker))
                {
                    break;
                }

                if (!worker.Hidden)
                {
                    AddSpriteMainThread(_pass.PlainPass, settings.WorkerSelectionImage,
                        WorldUtil.ToWorldPosition(worker.Position) + Vector3.up * Game.Settings.RenderLayerSettings.WorkerSelectionSpriteYOffset,
                        1f, false, default, CreateSubtractRGBOffset(settings.WorkerSelectionColor), default);
                }

                // The null-conditional yields a null path when the worker has no task.
                var path = worker.Task?[worker.SubTaskIndex].Path;

                if (path == null)
                {
                    break;
                }

                var wokerPosYOffset = Vector3.up * Game.Settings.RenderLayerSettings.WorkerPathSpriteYOffset;
                var end        = WorldUtil.ToWorldPosition(worker.Position) + wokerPosYOffset;
                // Walks the path backward: the first segment joins the worker to the last path
                // point, then each point to the one before it. Markers sit every
                // GridWidthInWorldUnits * WorkerPathTileSize units from src toward end, so a
                // 3-unit segment with step 0.5 gets 6 markers, at 0 to 2.5.
                for (int i = path.Count - 1; i >= 0; i--)
                {
                    var src      = WorldUtil.ToWorldPosition(path[i]) + wokerPosYOffset;
                    var srcToEnd = (end - src).normalized;
                    {
                        float dist = Vector3.Distance(end, src);
                        for (float j = 0; j < dist; j += Game.Settings.GridWidthInWorldUnits * Game.Settings.RenderLayerSettings.WorkerPathTileSize)
                        {
                            AddSpriteMainThread(
                                _pass.PlainPass,
                                settings.WorkerMovementImage,
                                src + srcToEnd * j + wokerPosYOffset,
                                1,
                                false,
                                default,
                                CreateSubtractRGBOffset(settings.WorkerSelectionColor),
                                default);
                        }
                    }
                    end = src;
                }

                break;
            }
            case InteractionMode.DestructionTool:
            {
                // Full-grid scan that marks each building already under deconstruction.
                foreach (var position in WorldIterators.GridRect(world, new GridPosition(0, 0),
                             new GridPosition(world.GridWidth, world.GridHeight)))
                {
                    if (WorldUtil.GetFieldOccupant(world, position, out var occupant))
                    {
                        if (occupant.Type == OccupantType.Building
                            && occupant.State == FieldOccupantState.Deconstruction)
                        {
                            var image = settings.DestructionToolActiveColor;
                            var sprite = settings.DestructionToolActiveImage;
                            AddSpriteMainThread(_pass.PlainPass, sprite, position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.DestructionToolYOffset, 1f,
                                false, default, CreateSubtractRGBOffset(image), default);
                        }
                    }
                }

                // A non-OccupantState current state is only logged; the filter checks below still
                // call methods on state.
                var state = world.StateManager.GetCurrentState() as OccupantState;
                if(state == null) Debug.LogError("Illegal State");

                // While a drag selection exists it is drawn and the case ends, so the hover marker
                // appears only when no drag is active.
                if (input.HasStartSelection)
                {
                    var selection = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection,
                        input.EndSelection);
                    foreach (var position in WorldIterators.GridRect(world, selection.start,
                                 selection.size))
                    {
                        var color = world.Input.NegationActive
                            ? settings.ReverseDestructionToolColor
                            : settings.DestructionToolDefaultColor;
                        var sprite = settings.DestructionToolDefaultImage;
                        // An occupant inside the filter gets the active look. An empty cell that
                        // carries a plot gets it only when no filter is active, and outside
                        // negation it uses the plot image.
                        if (WorldUtil.GetFieldOccupant(world, position, out var occupant))
                        {
                            if (state.IsWithinFilter(occupant, world.Input.NegationActive))
                            {
                                color = world.Input.NegationActive
                                    ? settings.ReverseDestructionToolColor
                                    : settings.DestructionToolActiveColor;
                                sprite = settings.DestructionToolActiveImage;
                            }
                        }else if (!state.GetIsFilterActive())
                        {

                            if (world.Field(position)->PlotID != FieldOccupantID.None)
                            {
                                color = world.Input.NegationActive
                                    ? settings.ReverseDestructionToolColor
                                    : settings.DestructionToolActiveColor;
                                if (!world.Input.NegationActive)
                                {
                                    if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                                    {
                                        sprite = settings.PlotImageNoAA;
                                    }
                                    else
                                    {
                                        sprite = settings.PlotImage;
                                    }
                                }
                            }
                        }
                        AddSpriteMainThread(
                            _pass.PlainPass,
                            sprite,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.DestructionToolRectYOffset,
                            1,
                            false, default, CreateSubtractRGBOffset(color), default);
                    }

                    break;
                }

                if (!input.IsHovering)
                {
                    break;
                }

                var position02 = input.Hover;
                if (!WorldUtil.GetFieldOccupant(world, position02, out var occupant02))
                {
                    break;
                }

                var color02 = Color.white;
                SpriteData sprite02 = null;
                // The hover check passes true as a third argument to IsWithinFilter, unlike the
                // drag selection; without a match no sprite is set and nothing is drawn.
                if (state.IsWithinFilter(occupant02, world.Input.NegationActive, true))
                {
                    color02 = world.Input.NegationActive
                        ? settings.ReverseDestructionToolColor
                        : settings.DestructionToolActiveColor;
                    sprite02 = settings.DestructionToolActiveImage;
                }

                if (sprite02 == null)
                {
                    break;
                }

                AddSpriteMainThread(_pass.PlainPass, sprite02,
                    position02.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.DestructionToolHoverYOffset, 1f, false, default,
                    CreateSubtractRGBOffset(color02), default);
                break;
            }
            case InteractionMode.CancelTool:
            {
                // Full-grid scan marking each occupant that can be cancelled, followed by the same
                // drag-then-hover structure as the destruction tool.
                foreach (var position in WorldIterators.GridRect(world, new GridPosition(0, 0),
                             new GridPosition(world.GridWidth, world.GridHeight)))
                {
                    if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
                        && WorldUtil.CanBeCancelled(occupant))
                    {
                        var image = settings.CancelToolPossibleColor;
                        var sprite = settings.CancelToolActiveImage;
                        AddSpriteMainThread(_pass.PlainPass, sprite,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.CancelToolYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(image), default);
                    }
                }

                if (input.HasStartSelection)
                {
                    var selection = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection,
                        input.EndSelection);
                    foreach (var position in WorldIterators.GridRect(world, selection.start,
                                 selection.size))
                    {
                        var color = settings.CancelToolDefaultColor;
                        var sprite = settings.CancelToolDefaultImage;
                        if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
                            && WorldUtil.CanBeCancelled(occupant))
                        {
                            color = settings.CancelToolActiveColor;
                            sprite = settings.CancelToolActiveImage;
                        }

                        AddSpriteMainThread(_pass.PlainPass, sprite,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.CancelToolRectYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(color), default);
                    }

                    break;
                }

                if (!input.IsHovering)
                {
                    break;
                }

                var position02 = input.Hover;
                if (!WorldUtil.GetFieldOccupant(world, position02, out var occupant02)
                    || !WorldUtil.CanBeCancelled(occupant02))
                {
                    break;
                }

                var color02 = settings.CancelToolActiveColor;
                var sprite02 = settings.CancelToolActiveImage;
                AddSpriteMainThread(_pass.PlainPass, sprite02,
                    position02.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.CancelToolHoverYOffset, 1f, false, default,
                    CreateSubtractRGBOffset(color02), default);
                break;
            }
            case InteractionMode.PlacePlot:
            {
                // Only buildings with a radius show the plot placement area.
                if (!WorldUtil.GetFieldOccupant(world, input.SelectedEntity, out var selectedOccupant)
                    || selectedOccupant.Type != OccupantType.Building
                    || !selectedOccupant.Settings.Building.HasRadius())
                {
                    break;
                }

                var circleIterator =
                    WorldIterators.GridCircle(world, selectedOccupant.Position, selectedOccupant.Settings.Size,
                        selectedOccupant.Settings.Building.Radius);
                foreach (var position in circleIterator)
                {
                    // Base colors, no highlighting, so unusable and occupied cells inside the
                    // radius are tinted.
                    RenderRadiusGroundSprites(world, position, selectedOccupant.Settings, settings);
                }

                break;
            }
            case InteractionMode.CollectionTool:
            {
                // Full-grid scan marking occupants already marked for collection.
                foreach (var position in WorldIterators.GridRect(world, new GridPosition(0, 0),
                             new GridPosition(world.GridWidth, world.GridHeight)))
                {
                    if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
                        && occupant.Cold->MarkedForCollection)
                    {
                        var color = settings.HarvestingToolHarvestColor;
                        var sprite = settings.HarvestingToolHarvestImage;
                        if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                        {
                            sprite = settings.HarvestingToolHarvestImageNoAA;
                        }
                        AddSpriteMainThread(_pass.PlainPass, sprite,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.HarvestToolYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(color), default);
                    }
                }

                var state = world.StateManager.GetCurrentState() as OccupantState;
                if(state == null) Debug.LogError("Illegal State");

                if (input.HasStartSelection)
                {
                    var selection = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection,
                        input.EndSelection);
                    foreach (var position in WorldIterators.GridRect(world, selection.start,
                                 selection.size))
                    {
                        var color = input.NegationActive
                            ? settings.HarvestingToolRemoveHarvestColor
                            : settings.HarvestingToolDefaultColor;
                        var sprite = settings.HarvestingToolDefaultImage;
                        if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
                            && state.IsWithinFilter(occupant,input.NegationActive))
                        {
                            color = input.NegationActive
                                ? settings.HarvestingToolRemoveHarvestColor
                                : settings.HarvestingToolHarvestColor;
                            sprite = settings.HarvestingToolHarvestImage;
                            if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                            {
                                sprite = settings.HarvestingToolHarvestImageNoAA;
                            }
                        }

                        AddSpriteMainThread(_pass.PlainPass, sprite,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.HarvestToolRectYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(color), default);
                    }

                    break;
                }

                if (!input.IsHovering)
                {
                    break;
                }

                var position02 = input.Hover;
                // The hover marker is skipped while any entity is hovered, or when the cell's
                // occupant fails the filter.
                if (input.HoverEntity != EntityID.None || !WorldUtil.GetFieldOccupant(world, position02, out var occupant02)
                        || !state.IsWithinFilter(occupant02,input.NegationActive, true))
                {
                    break;
                }

                var color02 = input.NegationActive
                    ? settings.HarvestingToolRemoveHarvestColor
                    : settings.HarvestingToolHarvestColor;
                var sprite02 = settings.HarvestingToolHarvestImage;
                if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                {
                    sprite02 = settings.HarvestingToolHarvestImageNoAA;
                }
                AddSpriteMainThread(_pass.PlainPass, sprite02,
                    position02.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.HarvestToolHoverYOffset, 1f, false, default,
                    CreateSubtractRGBOffset(color02), default);
                break;
            }
            case InteractionMode.PlaceRoad:
            {
                // Computed every frame, even without a drag, because the hover check below also
                // uses it.
                var roadPositions = GridPosition.CalculateRoadPositions(world, input.StartSelection, input.EndSelection);
                if (input.HasStartSelection)
                {
                    foreach (var position in roadPositions)
                    {
                        var color = WorldUtil.IsFieldFree(world, position)
                            ? settings.RoadFieldFreeColor
                            : WorldUtil.IsFieldFreeForBuildingPlacement(world, position, AnimalRegionType.FullAnimal)
                                ? settings.RoadFieldOccupiedColor
                                : settings.RoadFieldBlockedColor;
                        AddSpriteMainThread(_pass.PlainPass, settings.RoadPlacementImage,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.RoadToolYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(color), default);
                    }
                }

                if (!input.IsHovering)
                {
                    break;
                }

                var nextPosition = input.Hover;
                // During a drag, a hovered cell already on the road path gets no second marker.
                if (roadPositions.Contains(nextPosition) && input.HasStartSelection)
                {
                    break;
                }
                var nextColor = WorldUtil.IsFieldFree(world, nextPosition)
                    ? settings.RoadFieldFreeColor
                    : WorldUtil.IsFieldFreeForBuildingPlacement(world, nextPosition, AnimalRegionType.FullAnimal)
                        ? settings.RoadFieldOccupiedColor
                        : settings.RoadFieldBlockedColor;

                AddSpriteMainThread(_pass.PlainPass, settings.RoadPlacementImage,
                    nextPosition.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.RoadToolHoverYOffset, 1f, false, default,
                    CreateSubtractRGBOffset(nextColor), default);
                break;
            }
            case InteractionMode.Priority:
            {
                foreach (var position in WorldIterators.GridRect(world, new GridPosition(0, 0),
                             new GridPosition(world.GridWidth, world.GridHeight)))
                {
                    if (WorldUtil.GetFieldOccupant(world, position, out var occupant) && occupant.UsesPriority())
                    {
                        // Occupants without a priority show the field marker, unless negation is
                        // active.
                        if (!input.NegationActive && occupant.Cold->Priority == 0)
                        {
                            var priorityImage = settings.PriorityFieldImage;
                            if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                            {
                                priorityImage = settings.PriorityFieldImageNoAA;
                            }
                            AddSpriteMainThread(_pass.PlainPass, priorityImage,
                                position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolFieldYOffset, 1f, false,
                                default,
                                CreateSubtractRGBOffset(settings.PriorityToolDefaultColor), default);
                        }

                        if (occupant.Cold->Priority > 0)
                        {
                            var sprite = GetPriorityImage(
                                settings, occupant.Cold->Priority);
                            var color = GetPriorityColor(
                                settings, occupant.Cold->Priority);
                            AddSpriteMainThread(_pass.PlainPass, sprite,
                                position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolStarYOffset, 1f, false,
                                default,
                                CreateSubtractRGBOffset(color), default);
                        }
                    }
                }

                if (input.HasStartSelection)
                {
                    var selection = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection,
                        input.EndSelection);
                    foreach (var position in WorldIterators.GridRect(world, selection.start,
                                 selection.size))
                    {
                        var sprite = settings.PriorityToolDefaultImage;
                        var color = settings.PriorityToolDefaultColor;
                        if (WorldUtil.GetFieldOccupant(world, position, out var occupant)
                            && occupant.UsesPriority())
                        {
                            // Adding previews the image for SelectedPriority, but the color comes
                            // from the occupant's current priority, which is 0 here, so it
                            // resolves to PriorityToolDefaultColor.
                            if (!input.NegationActive && occupant.Cold->Priority == 0)
                            {
                                sprite = GetPriorityImage(settings, world.Input.SelectedPriority);
                                color = GetPriorityColor(
                                    settings, occupant.Cold->Priority);
                            }
                            else if (input.NegationActive && occupant.Cold->Priority > 0)
                            {
                                sprite = GetPriorityImage(settings, occupant.Cold->Priority);
                                color = settings.RemovePriorityColor;
                            }
                        }

                        AddSpriteMainThread(_pass.PlainPass, sprite,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolAddRemoveYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(color), default);
                    }

                    break;
                }

                if (!input.IsHovering)
                {
                    break;
                }

                var position02 = input.Hover;
                if (!WorldUtil.GetFieldOccupant(world, position02, out var occupant02)
                    || !occupant02.UsesPriority())
                {
                    break;
                }

                if (!input.NegationActive && occupant02.Cold->Priority == 0)
                {
                    var priorityImage = GetPriorityImage(settings, world.Input.SelectedPriority);
                    var priorityColor = GetPriorityColor(
                        settings, occupant02.Cold->Priority);
                    AddSpriteMainThread(_pass.PlainPass, priorityImage,
                        position02.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolHoverFieldYOffset, 1f, false,
                        default,
                        CreateSubtractRGBOffset(priorityColor), default);
                }
                else if (input.NegationActive && occupant02.Cold->Priority > 0)
                {
                    var priorityImage = GetPriorityImage(
                        settings, occupant02.Cold->Priority);
                    var removePriorityColor = settings.RemovePriorityColor;
                    AddSpriteMainThread(_pass.PlainPass, priorityImage,
                        position02.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PriorityToolHoverStarYOffset, 1f, false,
                        default,
                        CreateSubtractRGBOffset(removePriorityColor), default);
                }

                break;
            }
            // The UI mode draws no overlay.
            case InteractionMode.UI:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Draws plot cells of the selected building when it has a customizable plot, and in PlacePlot
    /// mode previews adding or removing cells under the drag rectangle or the hovered cell.
    /// </summary>
    private static unsafe void RenderPlotInteractions(World world)
    {
        var input = world.Input;
        var config = Game.Settings.InteractionModeSettings;
        if (WorldUtil.GetFieldOccupant(world, input.SelectedEntity, out var selectedOccupant)
            && selectedOccupant.Type == OccupantType.Building
            && selectedOccupant.Settings.Building.HasCustomizablePlot)
        {
            var circleIterator =
                WorldIterators.GridCircle(world, selectedOccupant.Position, selectedOccupant.Settings.Size,
                    selectedOccupant.Settings.Building.Radius);
            // Existing plot cells are those in the radius whose PlotID equals the building's ID.
            if (selectedOccupant.Cold->HasPlot)
            {
                foreach (var position in circleIterator)
                {
                    if (world.Field(position)->PlotID == selectedOccupant.ID)
                    {
                        var image = config.PlotImage;
                        if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
                        {
                            image = config.PlotImageNoAA;
                        }
                        AddSpriteMainThread(_pass.PlainPass, image,
                            position.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotSpriteYOffset, 1f, false, default,
                            CreateSubtractRGBOffset(config.PlotColor), default);
                    }
                }
            }

            if (world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot)
            {
                // Negation previews removal: cells already in this plot are tinted
                // RemovePlotColor, others get the rectangle color.
                if (input.NegationActive)
                {
                    if (input.HasStartSelection)
                    {
                        var selection = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection,
                            input.EndSelection);
                        foreach (var position in WorldIterators.GridRect(world, selection.start, selection.size))
                        {
                            RenderRemovePlotSelectionSprite(world, position,
                                world.Field(position)->PlotID == selectedOccupant.ID);
                        }
                    }
                    else if (input.IsHovering)
                    {
                        var position = input.Hover;
                        RenderRemovePlotSelectionSprite(world, position, world.Field(position)->PlotID == selectedOccupant.ID);
                    }
                }
                else
                {
                    if (input.HasStartSelection)
                    {
                        var selection = GridPosition.CreateStartAndSizeFromStartAndEnd(input.StartSelection,
                            input.EndSelection);
                        foreach (var position in WorldIterators.GridRect(world, selection.start, selection.size))
                        {
                            // Checks whether the cell lies inside the building's radius by a
                            // linear scan of the circle, so cost is selection cells times circle
                            // cells.
                            var possible = false;
                            foreach (var plotPos in circleIterator)
                            {
                                if (plotPos == position)
                                {
                                    possible = true;
                                    break;
                                }
                            }

                            // When the building specifies field types, only cells whose ground
                            // type is in that list qualify.
                            var isWithinPlot = !selectedOccupant.Settings.Building.SpecifyFieldTypes ||
                                               selectedOccupant.Settings.Building.FieldTypes.Contains(
                                                   Game.Settings.Fields[(int)world.Field(position)->Type]);
                            var isPlot = world.Field(position)->PlotID == selectedOccupant.ID;
                            var isOccupied = false;
                            // A cell counts as occupied when it holds a building or a plant with
                            // the Tree function.
                            if (WorldUtil.GetFieldOccupant(world, world.Field(position)->OccupantID,
                                    out var occupant))
                            {
                                isOccupied = occupant.Type == OccupantType.Building ||
                                             occupant.Settings.Plant.HasFunction(PlantFilterType.Tree);
                            }

                            RenderAddPlotSelectionSprite(world, position, possible && isWithinPlot, isPlot,
                                isOccupied);
                        }
                    }
                    else if (input.IsHovering)
                    {
                        var position = input.Hover;
                        var possible = false;
                        foreach (var plotPos in circleIterator)
                        {
                            if (plotPos == position)
                            {
                                possible = true;
                                break;
                            }
                        }

                        var isWithinPlot = !selectedOccupant.Settings.Building.SpecifyFieldTypes ||
                                           selectedOccupant.Settings.Building.FieldTypes.Contains(
                                               Game.Settings.Fields[(int)world.Field(position)->Type]);
                        var isPlot = world.Field(position)->PlotID == selectedOccupant.ID;
                        var isOccupied = false;
                        if (WorldUtil.GetFieldOccupant(world, world.Field(position)->OccupantID,
                                out var occupant))
                        {
                            isOccupied = occupant.Type == OccupantType.Building ||
                                         occupant.Settings.Plant.HasFunction(PlantFilterType.Tree);
                        }

                        RenderAddPlotSelectionSprite(world, position, possible && isWithinPlot, isPlot, isOccupied);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws radius ground sprites around every building of the given setting that has a radius and
    /// lies inside the culling rectangle scaled by 1.5.
    /// </summary>
    private static void RenderRadiusOfBuildings(World world, InteractionModeSettings config, OccupantSettings setting)
    {
        var buildings = FieldOccupantSystem.GetBuildings(world,
            (h) => h.SettingsId == setting.ID && h.Settings.Building.HasRadius()
                                              && InCameraFrustrum(h.Position, 1.5f));

        for (int i = 0; i < buildings.Count; i++)
        {
            var building = buildings[i];
            var circleIterator =
                WorldIterators.GridCircle(world, building.Position, setting.Size,
                    setting.Building.Radius);
            foreach (var position in circleIterator)
            {
                RenderRadiusGroundSprites(world, position, setting, config);
            }
        }
    }

    /// <summary>
    /// Appends one radius cell marker. With basecolor, cells with an unusable field type and
    /// occupied cells of customizable plots get their own tints; with highlightObjects, gathering
    /// targets are highlighted.
    /// </summary>
    private static unsafe void RenderRadiusGroundSprites(World world, GridPosition pos, OccupantSettings occupant,
        InteractionModeSettings config, bool basecolor = true, bool highlightObjects = false,
        bool isOnBuilding = false)
    {
        var settings = config;
        Color color = basecolor ? settings.BuildingRadiusColor : settings.BuildingOtherRadiusColor;
        var sprite = settings.BuildingRadiusImage;
        if (basecolor)
        {
            // The field-type check takes precedence over the occupied check; only one of the two
            // tints applies.
            if (occupant.Building.SpecifyFieldTypes &&
                !occupant.Building.FieldTypes.Contains(Game.Settings.Fields[(int)world.Field(pos)->Type]))
            {
                color = settings.BuildingRadiusUnusableColor;
            }
            else if (occupant.Building.HasCustomizablePlot
                     && WorldUtil.GetFieldOccupant(world, world.Field(pos)->OccupantID, out var occup)
                     && (occup.Type == OccupantType.Building || occup.Settings.Plant.HasFunction(PlantFilterType.Tree)))
            {
                color = settings.PlotOccupiedColor;
            }
        }

        // For gathering buildings, a cell whose occupant's settings appear in AreaOccupants gets
        // the highlighted image and color.
        if (highlightObjects && occupant.Building.HasFunction(BuildingFunction.Gathering))
        {
            if (WorldUtil.GetFieldOccupant(world, pos, out var fieldOccupantPtr)
                && occupant.Building.Gathering.AreaOccupants.Any(o => o.ID == fieldOccupantPtr.Settings.ID))
            {
                // Highlighted cells under the building's own footprint are skipped entirely, so
                // they get no marker at all.
                if (isOnBuilding)
                {
                    return;
                }

                color = settings.HighlightedColor;
                sprite = settings.HighlightedImage;
            }
        }


        AddSpriteMainThread(_pass.PlainPass, sprite,
            pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.BuildingRadiusYOffset, 1, false, default,
            CreateSubtractRGBOffset(color), default);
    }

    /// <summary>
    /// Three outcomes: a cell inside the radius that is already in the plot gets the rectangle
    /// color; other cells inside the radius get the add color or, if occupied, the occupied color;
    /// cells outside get the not-possible color. Each outcome uses its own height offset.
    /// </summary>
    private static void RenderAddPlotSelectionSprite(World world, GridPosition pos, bool isPossible, bool isPlot, bool isOccupied)
    {
        var config = Game.Settings.InteractionModeSettings;
        SpriteData image = config.PlotSelectionImage;
        if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
        {
            image = config.PlotSelectionImageNoAA;
        }
        if (isPossible)
        {
            if (isPlot)
            {
                AddSpriteMainThread(_pass.PlainPass,
                    image,
                    pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotSelectionYOffset, 1, false, default,
                    CreateSubtractRGBOffset(config.PlotSelectionRectangleColor), default);
            }
            else
            {
                AddSpriteMainThread(_pass.PlainPass,
                    image,
                    pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotAdditionYOffset, 1, false, default,
                    CreateSubtractRGBOffset(isOccupied ? config.PlotOccupiedColor : config.AddPlotColor), default);
            }
        }
        else
        {
            AddSpriteMainThread(_pass.PlainPass,
                image,
                pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotNotPossibleYOffset, 1, false, default,
                CreateSubtractRGBOffset(config.NotPossibleToPlotColor), default);
        }
    }

    /// <summary>
    /// Removal preview: plot cells are tinted RemovePlotColor, other cells the rectangle color,
    /// each at its own height offset.
    /// </summary>
    private static void RenderRemovePlotSelectionSprite(World world, GridPosition pos, bool isPlot)
    {
        var config = Game.Settings.InteractionModeSettings;
        SpriteData image = config.PlotSelectionImage;
        if (GameSettings.Instance.AntiAliasingMode == EAntiAliasingMode.Off)
        {
            image = config.PlotSelectionImageNoAA;
        }
        if (isPlot)
        {
            AddSpriteMainThread(_pass.PlainPass,
                image,
                pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotSelectionYOffset, 1, false, default,
                CreateSubtractRGBOffset(config.RemovePlotColor), default);
        }
        else
        {
            AddSpriteMainThread(_pass.PlainPass,
                image,
                pos.ToWorldPosition + Vector3.up * Game.Settings.RenderLayerSettings.PlotRemovalYOffset, 1, false, default,
                CreateSubtractRGBOffset(config.PlotSelectionRectangleColor), default);
        }
    }

    /// <summary>
    /// Debug gizmos: occupant centers, doors, construction and mining positions (relative to the
    /// center), and worker centers with their animation target offsets.
    /// </summary>
    public static void RenderDebugInfo(World world)
    {
        var debug = Game.Settings.Debug;
        if (debug.OccupantCenter.Enabled || debug.OccupantDoor.Enabled ||
            debug.OccupantConstructionPositions.Enabled)
        {
            var iter = WorldIterators.AllOccupants(world);
            while (iter.Next())
            {
                var occupant = iter.Current;
                var occupantCenter = WorldUtil.ToWorldPosition(occupant.CalculateCenterPosition());
                var occupantDoor = WorldUtil.ToWorldPosition(occupant.CalculateDoorPosition());
                RenderPositionGizmo(debug.OccupantCenter, occupantCenter);
                RenderPositionGizmo(debug.OccupantDoor, occupantDoor);
                if (occupant.Type == OccupantType.Building)
                {
                    var building = occupant.Settings.Building;
                    if (building.ConstructionSettings != null &&
                        building.ConstructionSettings.ConstructionPositions != null)
                    {
                        for (int j = 0; j < building.ConstructionSettings.ConstructionPositions.Length; j++)
                        {
                            RenderPositionGizmo(debug.OccupantConstructionPositions,
                                occupantCenter + WorldUtil.ToWorldPosition(building.ConstructionSettings
                                    .ConstructionPositions[j]));
                        }
                    }
                }
                else if (occupant.Type == OccupantType.Plant)
                {
                    var plant = occupant.Settings.Plant;
                    if (plant.Mining.MiningPositions != null)
                    {
                        for (int j = 0; j < plant.Mining.MiningPositions.Length; j++)
                        {
                            RenderPositionGizmo(debug.OccupantConstructionPositions,
                                occupantCenter + WorldUtil.ToWorldPosition(plant.Mining.MiningPositions[j]));
                        }
                    }
                }
            }
        }

        if (debug.WorkerAnimationOffset.Enabled)
        {
            foreach (var worker in world.Workers.Values)
            {
                var worldAnimation = WorkerSystem.GetAnimation(worker);
                Vector3 offset = Vector3.zero;
                // The target offset points left when the animation is flipped and right otherwise,
                // scaled by the animation's TargetOffset.
                offset.x = worker.AnimationFlipped ? -1f : 1;
                offset.x *= worldAnimation.TargetOffset;
                var pos = WorldUtil.ToWorldPosition(worker.Position);
                RenderPositionGizmo(debug.WorkerCenter, pos);
                RenderPositionGizmo(debug.WorkerAnimationOffset, pos + offset);
            }
        }

        if (debug.WorkerAnimationOffset.Enabled)
        {
            foreach (var worker in world.Workers.Values)
            {
                var worldAnimation = WorkerSystem.GetAnimation(worker);
                Vector3 offset = Vector3.zero;
                offset.x = worker.AnimationFlipped ? -1f : 1;
                offset.x *= worldAnimation.TargetOffset;
                var pos = WorldUtil.ToWorldPosition(worker.Position);
                RenderPositionGizmo(debug.WorkerCenter, pos);
                RenderPositionGizmo(debug.WorkerAnimationOffset, pos + offset);
            }
        }
    }

    /// <summary>
    /// Does nothing unless this gizmo is enabled; the gizmo's own color, offset and scale apply.
    /// </summary>
    public static void RenderPositionGizmo(DebugSetting.PositionGizmo setting, Vector3 position)
    {
        if (setting.Enabled)
        {
            AddSpriteMainThread(_pass.PlainPass, setting.Sprite, position + setting.Offset, setting.Scale, false,
                default,
                CreateSubtractRGBOffset(setting.Color), default);
        }
    }

    /// <summary>
    /// Walks one occupant's sprite chain and appends each entry whose condition matches state to
    /// the right pass. args is carried between entries, so fields set for one entry stay for later
    /// ones unless overwritten. Capacity is not checked here; overfilling a pass throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static unsafe void DisplayOccupant(RenderPasses pass, OccupantSprite* sprites, float positionX, float positionZ, float scale,
        double time, SpriteCondition state, bool flip, bool showOutline, ref BillboardData args, EntityID id,
        byte activeRoadByte, bool selectable, Color32 skinColor)
    {
        // Only the low 16 bits of ID are encoded; ID 300 gives r 44 and g 1. The type goes into b.
        args.IDColor.r = (byte)id.ID;
        args.IDColor.g = (byte)(id.ID >> 8);
        args.IDColor.b = (byte)(id.Type);
        args.IDColor.a = 0;

        do
        {
            var next = sprites + 1;
            // Animated entries span FrameCount consecutive records. The frame is floor(time *
            // FramesPerSecond) % FrameCount; 8 fps at time 2.3 with 4 frames gives floor(18.4) =
            // 18, then 18 % 4 = 2. next then skips all frames.
            if (sprites->FrameCount > 1)
            {
                int index = unchecked((int)(Math.Floor(time * sprites->FramesPerSecond) % sprites->FrameCount));
                next = sprites + sprites->FrameCount;
                sprites = sprites + index;
            }

            // Road tile sets span 47 consecutive records; the road neighbor byte selects one and
            // next skips past all 47.
            if (sprites->IsRoadTileSet)
            {
                uint index = WorldUtil.CalculateRoadSpriteIndex(activeRoadByte);
                next = sprites + 47;
                sprites = sprites + index;
            }

            // Entries whose condition does not match are not drawn, but the walk still moves on to
            // next.
            if (state.IsValid(sprites->Condition, sprites->ConditionMask))
            {
                // Height comes only from the sprite offset, so the occupant sits on the ground
                // plane.
                args.Position.x = positionX + sprites->Offset.x * scale;
                args.Position.y = sprites->Offset.y * scale;
                args.Position.z = positionZ + sprites->Offset.z * scale;
                args.UVRect = sprites->UVRect;
                args.TextureIndex = sprites->TextureIndex;
                var pivot = sprites->Pivot;
                // Flipping swaps the UV x and y, mirrors the x offset around the anchor and uses
                // the flipped pivot.
                if (flip)
                {
                    float tmp = args.UVRect.x;
                    args.UVRect.x = args.UVRect.y;
                    args.UVRect.y = tmp;
                    pivot = sprites->FlippedPivot;
                    args.Position.x = positionX - sprites->Offset.x * scale;
                }

                // This overwrites the scale parameter itself, so every later entry in the chain
                // also uses 1.
                if (sprites->IgnoreScale)
                {
                    scale = 1;
                }

                args.Scale.x = sprites->Scale.x * scale;
                args.Scale.y = sprites->Scale.y * scale;

                // Flat sprites are lifted by FlatYOffset and keep their anchor, while upright
                // sprites are moved back by their pivot.
                if (sprites->Flat)
                {
                    args.Position.y += sprites->FlatYOffset;
                }
                else
                {
                    args.Position.x -= pivot.x * scale;
                    args.Position.y -= pivot.y * scale;
                    args.Position.z -= pivot.z * scale;
                }

                // The outline needs both a hovered occupant and a sprite that allows hover
                // outlines.
                args.OutlineColor.a = (byte)((showOutline && sprites->HoverOutline) ? 255 : 0);
                args.IDColor.a = (byte)(((sprites->Selectable || sprites->IsForSelectionOnly) && selectable) ? 255 : 0);

                // Selection-only entries go only to ID passes; flat ones go to the flat pass and
                // also to its ID pass when selectable; worker-shader ones go to the worker pass
                // with the skin color; the rest go to the combined pass, which RenderCombinedPass
                // also draws into the ID layer.
                if (sprites->IsForSelectionOnly)
                {
                    if (sprites->Flat)
                    {
                        pass.PlainPassID.Data[pass.PlainPassID.Count++] = args;
                    }
                    else
                    {
                        pass.BillboardPassID.Data[pass.BillboardPassID.Count++] = args;
                    }
                }
                else if (sprites->Flat)
                {
                    pass.PlainPass.Data[pass.PlainPass.Count++] = args;
                    if (sprites->Selectable)
                    {
                        pass.PlainPassID.Data[pass.PlainPassID.Count++] = args;
                    }
                }
                else if (sprites->UseWorkerShader)
                {
                    args.SkinColor = skinColor;
                    pass.WorkerPass.Data[pass.WorkerPass.Count++] = args;
                }
                else
                {
                    pass.CombinedPass.Data[pass.CombinedPass.Count++] = args;
                }
            }

            // The LastSprite flag of the entry actually used (the chosen frame or road tile) ends
            // the walk.
            if (sprites->LastSprite)
            {
                break;
            }

            sprites = next;
        } while (true);
    }

    /// <summary>
    /// Places a ghost of an occupant type at a grid cell, on the calling thread, for placement
    /// previews.
    /// </summary>
    private static unsafe void DisplayOccupantMainThread(
        World world,
        RenderPasses pass,
        OccupantSettings occupant,
        GridPosition gridPosition,
        Vector2 offset,
        float scale,
        bool flip,
        float dither,
        EntityID id)
    {
        var worldPosition =
            gridPosition.ToWorldPosition + WorldUtil.ToWorldPosition(offset + occupant.SpritePivot);

        var rgbOffset = CreateRGBOffset(dither);

        var sprites = &world.Sprites[occupant.SpriteDataIndex];
        var condition = new SpriteCondition();
        // Only the Complete state is set, so the preview shows the finished occupant's sprites.
        condition.SetState(FieldOccupantState.Complete);

        var args = new BillboardData
        {
            RGBOffset = rgbOffset,
            SkinColor = Color.clear,
        };

        // Time 0 picks the first animation frame, with no outline, not selectable, road byte 0 and
        // no skin.
        DisplayOccupant(pass, sprites, worldPosition.x, worldPosition.z, scale, 0, condition,
            flip, false, ref args, id, default, false, Color.clear);
    }


    /// <summary>
    /// Scales each channel to half range: white becomes (127, 127, 127), the neutral tint, and (1,
    /// 0.5, 0) becomes (127, 63, 0). Alpha is dither * 255.
    /// </summary>
    private static Color32 CreateSubtractRGBOffset(Color color, float dither = 1)
    {
        return new Color32((byte)(color.r * 127), (byte)(color.g * 127), (byte)(color.b * 127),
            (byte)(dither * 255));
    }

    /// <summary>
    /// Neutral tint with opacity; dither 0.65 gives alpha 165 after the cast truncates 165.75.
    /// </summary>
    private static Color32 CreateRGBOffset(float dither = 1)
    {
        return new Color32(127, 127, 127, (byte)(dither * 255));
    }

    /// <summary>
    /// Same layout as CreateSubtractRGBOffset but scales channels to the full 0 to 255 range, so
    /// white becomes (255, 255, 255).
    /// </summary>
    public static Color32 ConvertColorToColor32(Color color, float dither = 1)
    {
        return new Color32((byte)(color.r * 255), (byte)(color.g * 255), (byte)(color.b * 255),
            (byte)(dither * 255));
    }

    /// <summary>
    /// Appending variant for code that may run on batch threads: it never calls Init and writes
    /// only into the given pass.
    /// </summary>
    private static void AddSprite(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale, bool flip,
        Color32 rgbOffset, Color32 outlineColor, EntityID id, bool isSelectable,
        bool showOutline, bool isHover)
    {
        // Uninitialized sprites are queued and skipped; Render initializes them after the batches,
        // so they appear from the next frame on.
        if (!sprite.Initialized)
        {
            _uninitializedSprites.TryAdd(sprite, 0);
            return;
        }

        // Without an id, the ID and outline fields are not written, so that slot keeps whatever
        // was last stored at this index.
        if (id != EntityID.None)
        {
            pass.Data[pass.Count].IDColor.r = (byte)id.ID;
            pass.Data[pass.Count].IDColor.g = (byte)(id.ID >> 8);
            pass.Data[pass.Count].IDColor.b = (byte)id.Type;
            pass.Data[pass.Count].IDColor.a = (byte)(isSelectable ? 255 : 0);
            pass.Data[pass.Count].SkinColor = new Color32();
            pass.Data[pass.Count].OutlineColor = outlineColor;
            // Non-short-circuit AND: the outline needs hover, showOutline and selectable all true.
            pass.Data[pass.Count].OutlineColor.a = (byte)((isHover & showOutline & isSelectable) ? 255 : 0);
        }

        var uvRect = sprite.UVRect;
        uvRect = flip ? new Vector4(uvRect.y, uvRect.x, uvRect.z, uvRect.w) : uvRect;
        var pivot = flip ? sprite.FlippedPivot : sprite.Pivot;
        // Passes with IgnorePivotOffset use the position as given; the others subtract the pivot
        // scaled by scale.
        var pos = pass.IgnorePivotOffset ? worldPosition : worldPosition - pivot * scale;

        pass.Data[pass.Count].SkinColor = new Color32();
        pass.Data[pass.Count].Position = pos;
        pass.Data[pass.Count].Scale = sprite.Scale * scale;
        pass.Data[pass.Count].UVRect = uvRect;
        pass.Data[pass.Count].TextureIndex = sprite.TextureIndex;
        pass.Data[pass.Count].RGBOffset = rgbOffset;

        ++pass.Count;
    }

    /// <summary>
    /// Convenience overload: no outline, no id, no skin, and a neutral tint with the given opacity.
    /// </summary>
    private static void AddSpriteMainThread(RenderPass pass, SpriteData sprite, Vector3 worldPosition,
        float scale = 1, bool flip = false, float dither = 1)
    {
        AddSpriteMainThread(pass, sprite, worldPosition, scale, flip, default, CreateRGBOffset(dither),
            default);
    }

    /// <summary>
    /// Full appending variant for the calling thread: it initializes the sprite on demand, so it is
    /// drawn this frame, and writes every field of the record.
    /// </summary>
    private static void AddSpriteMainThread(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale,
        bool flip,
        Color32 outlineColor, Color32 hsvOffset, Color32 idColor, Color32 skinColor)
    {
        if (!sprite.Initialized)
        {
            sprite.Init();
        }

        var uvRect = sprite.UVRect;
        uvRect = flip ? new Vector4(uvRect.y, uvRect.x, uvRect.z, uvRect.w) : uvRect;
        var pivot = flip ? sprite.FlippedPivot : sprite.Pivot;
        var pos = pass.IgnorePivotOffset ? worldPosition : worldPosition - pivot * scale;
        pass.Data[pass.Count].Position = pos;
        pass.Data[pass.Count].Scale = sprite.Scale * scale;
        pass.Data[pass.Count].UVRect = uvRect;
        pass.Data[pass.Count].TextureIndex = sprite.TextureIndex;
        pass.Data[pass.Count].RGBOffset = hsvOffset;
        pass.Data[pass.Count].OutlineColor = outlineColor;
        pass.Data[pass.Count].IDColor = idColor;
        pass.Data[pass.Count].SkinColor = skinColor;

        ++pass.Count;
    }

    /// <summary>
    /// Same as the full overload with a clear skin color.
    /// </summary>
    private static void AddSpriteMainThread(RenderPass pass, SpriteData sprite, Vector3 worldPosition, float scale,
        bool flip,
        Color32 outlineColor, Color32 hsvOffset, Color32 idColor)
    {
        AddSpriteMainThread(pass, sprite, worldPosition, scale, flip, outlineColor, hsvOffset, idColor,
            Color.clear);
    }

    /// <summary>
    /// Uploads and draws one ground pass as one quad per enabled cell, then empties it for the next
    /// frame.
    /// </summary>
    private static void RenderGroundPass(GroundPass pass)
    {
        if (pass.PositionCount == 0)
        {
            return;
        }

        // With OnlySendDataInFirstFrame set, data is uploaded only in the first frame. Later
        // frames draw whatever the GPU buffers already hold, using this frame's counts.
        if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
        {
            pass.PositionBuffer.SetData(pass.Positions, 0, 0, pass.PositionCount);
            pass.BlendBuffer.SetData(pass.Blends, 0, 0, pass.BlendCount);
        }

        // Buffers are bound on every draw, since the property block is per pass and the binding is
        // cheap.
        pass.MaterialPropertyBlock.SetBuffer("_Position", pass.PositionBuffer);
        pass.MaterialPropertyBlock.SetBuffer("_Blend", pass.BlendBuffer);

        // A 1000-unit cube around the origin serves as the draw bounds, so Unity's bounds culling
        // does not drop the procedural draw for views inside it.
        var bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
        Graphics.DrawProcedural(
            Game.Settings.FloorMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.PositionCount * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.Off,
            true, _FlatGroundLayer
        );

        // Reset so the next frame refills the pass from zero.
        pass.PositionCount = 0;
        pass.BlendCount = 0;
    }

    /// <summary>
    /// Uploads, binds and draws one pass with its own material, shadow settings and layer, then
    /// resets its count.
    /// </summary>
    private static void RenderSinglePass(RenderPass pass)
    {
        if (pass.Count == 0)
        {
            return;
        }


        if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
        {
            pass.DataBuffer.SetData(pass.Data, 0, 0, pass.Count);
        }

        pass.MaterialPropertyBlock.SetBuffer(_Data, pass.DataBuffer);

        var bounds = new Bounds(Vector3.zero, Vector3.one * 1000);

        Graphics.DrawProcedural(
            pass.Material,
           bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            pass.CastingMode,
            pass.ReceiveShadow, pass.Layer
        );
        pass.Count = 0;
    }

    /// <summary>
    /// Draws the combined pass three times from one buffer: color billboards on layer 0, shadow
    /// casters only on the flat ground layer, and the ID layer for picking.
    /// </summary>
    private static void RenderCombinedPass(RenderPass pass)
    {
        if (pass.Count == 0)
        {
            return;
        }

        if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
        {
            pass.DataBuffer.SetData(pass.Data, 0, 0, pass.Count);
        }


        var bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
        pass.MaterialPropertyBlock.SetBuffer(_Data, pass.DataBuffer);

        Graphics.DrawProcedural(
            Game.Settings.BillboardMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.Off, false, 0
        );

        Graphics.DrawProcedural(
            Game.Settings.BillboardShadowMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.ShadowsOnly, false, _FlatGroundLayer
        );

        Graphics.DrawProcedural(
            Game.Settings.IDMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.Off,
            false /* Receive shadows. */, _IDLayer
        );
        pass.Count = 0;
    }


    /// <summary>
    /// Same three draws as the combined pass, but with the worker materials.
    /// </summary>
    private static void RenderWorkerPass(RenderPass pass)
    {
        if (pass.Count == 0)
        {
            return;
        }

        if (_firstFrame || !Game.Settings.OnlySendDataInFirstFrame)
        {
            pass.DataBuffer.SetData(pass.Data, 0, 0, pass.Count);
        }

        var bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
        pass.MaterialPropertyBlock.SetBuffer(_Data, pass.DataBuffer);
        Graphics.DrawProcedural(
            Game.Settings.WorkersBillboardMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.Off, false, 0
        );

        Graphics.DrawProcedural(
            Game.Settings.WorkersShadowMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.ShadowsOnly, false, _FlatGroundLayer
        );

        Graphics.DrawProcedural(
            Game.Settings.WorkersIDMaterial,
            bounds,
            MeshTopology.Triangles,
            _indexBuffer,
            pass.Count * 6,
            1, null,
            pass.MaterialPropertyBlock,
            ShadowCastingMode.Off,
            false /* Receive shadows. */, _IDLayer
        );

        pass.Count = 0;
    }
}
