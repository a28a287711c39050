/*
 * Smooths ground type weights across the grid. For each enabled field and each ground type from 1
 * up, CalculateBlend filters a 5x5 neighbourhood into four corner weights, and UpdateWeights moves
 * the stored Vector4 toward them by at most maxDelta. Init runs one pass over every field with a
 * step of 1. Update advances only dirty fields, by a step scaled to frame time, and a field stays
 * dirty until every MoveTowards call on it returns true.
 */
using Sirenix.Utilities;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

public static class FieldSystem
{
	public static void Init(World world)
	{
		// A blend value always lies between 0 and 1, so a step of 1 lets weights already in that
		// range reach their targets in this single pass.
		var maxDelta = 1;
		UpdateWeights(world, maxDelta, true);
	}

	public static void Update(World world)
	{
		// The step is deltaTime / GroundTransitionDuration, so a weight takes
		// GroundTransitionDuration seconds to go from 0 to 1; a duration of 2 and a deltaTime of
		// 0.05 give a step of 0.025.
		float maxDelta = Utilities.MathUtil.SafeDivision(1.0f, Game.Settings.GroundTransitionDuration) * world.Time.DeltaTime;
		UpdateWeights(world, maxDelta, false);
	}

	public unsafe static void UpdateWeights(World world, float maxDelta, bool ignoreDirty)
	{
		int fieldsCount = Game.Settings.Fields.Length;

		Field* fieldsPtr = world.Fields;
		// FieldTypeWeights holds fieldsCount - 1 Vector4s per field, one per type except type 0,
		// in field order, so every branch must advance the pointer by that many to stay aligned.
		Vector4* weightsPtr = world.FieldTypeWeights;
		// x is the outer loop and fieldsPtr advances once per y, so fields are stored at index x *
		// GridHeight + y; CalculateBlend relies on this, stepping by GridHeight along x and by 1
		// along y.
		for (int x = 0; x < world.GridWidth; x++)
		{
			for (int y = 0; y < world.GridHeight; y++, fieldsPtr++)
			{
				if (ignoreDirty || fieldsPtr->Dirty)
				{
					if (fieldsPtr->Enabled)
					{
						fieldsPtr->Dirty = false;
						for (int typeIndex = 1; typeIndex < fieldsCount; typeIndex++)
						{
							Vector4 blend = CalculateBlend(world, fieldsPtr, typeIndex);
							// The non-short-circuit & makes all four components move on every
							// call, even after one returns false.
							bool setFieldClean = Utilities.MathUtil.MoveTowards(ref weightsPtr->x, blend.x, maxDelta) &
								Utilities.MathUtil.MoveTowards(ref weightsPtr->y, blend.y, maxDelta) &
								Utilities.MathUtil.MoveTowards(ref weightsPtr->z, blend.z, maxDelta) &
								Utilities.MathUtil.MoveTowards(ref weightsPtr->w, blend.w, maxDelta);

							weightsPtr++;

							fieldsPtr->Dirty |= !setFieldClean;
						}
					} else
					{
						weightsPtr += (fieldsCount - 1);
					}
				} else
				{
					weightsPtr += (fieldsCount - 1);
				}
			}
		}
	}
	/// <summary>
	/// Returns 1 when a sample counts for typeIndex, meaning it is poisoned or its Type is at least
	/// typeIndex; a disabled neighbour is replaced by the centre field. A field of Type 2 therefore
	/// counts for typeIndex 1 and 2 but not 3.
	/// </summary>
	private unsafe static int GetTypeOrDefault(Field* field, Field* offsetted, int typeIndex)
	{
		if (offsetted->Enabled)
			field = offsetted;

		if (field->PoisonCount <= 0 && field->Type < typeIndex)
			return 0;

		return 1;
	}
	/// <summary>
	/// Samples x and y offsets from -2 to 2, then weights a 4x4 window per corner by 1,2,2,1 times
	/// 1,2,2,1, giving a total of 36 and a result between 0 and 1. x covers offsets -2..1 on both
	/// axes, y shifts that window +1 along x, z shifts it +1 along y, and w shifts both. If only
	/// the centre counts, each component is 4/36 ≈ 0.11.
	/// </summary>
	private unsafe static Vector4 CalculateBlend(World world, Field* field, int typeIndex)
	{
		int height = world.GridHeight;
		int height_2 = height + height;

		int lb = GetTypeOrDefault(field, field - height_2 - 2, typeIndex);
		int lb1 = GetTypeOrDefault(field, field - height - 2, typeIndex);
		int lb2 = GetTypeOrDefault(field, field - 2, typeIndex);
		int lb3 = GetTypeOrDefault(field, field + height - 2, typeIndex);
		int lb4 = GetTypeOrDefault(field, field + height_2 - 2, typeIndex);

		int l = GetTypeOrDefault(field, field - height_2 - 1, typeIndex);
		int l1 = GetTypeOrDefault(field, field - height - 1, typeIndex);
		int l2 = GetTypeOrDefault(field, field - 1, typeIndex);
		int l3 = GetTypeOrDefault(field, field + height - 1, typeIndex);
		int l4 = GetTypeOrDefault(field, field + height_2 - 1, typeIndex);

		int c0 = GetTypeOrDefault(field, field - height_2, typeIndex);
		int c1 = GetTypeOrDefault(field, field - height, typeIndex);
		int c = GetTypeOrDefault(field, field, typeIndex);
		int c2 = GetTypeOrDefault(field, field + height, typeIndex);
		int c3 = GetTypeOrDefault(field, field + height_2, typeIndex);

		int rt = GetTypeOrDefault(field, field - height_2 + 1, typeIndex);
		int rt1 = GetTypeOrDefault(field, field - height + 1, typeIndex);
		int r = GetTypeOrDefault(field, field + 1, typeIndex);
		int rt2 = GetTypeOrDefault(field, field + height + 1, typeIndex);
		int rt3 = GetTypeOrDefault(field, field + height_2 + 1, typeIndex);

		int rt4 = GetTypeOrDefault(field, field - height_2 + 2, typeIndex);
		int rt5 = GetTypeOrDefault(field, field - height + 2, typeIndex);
		int rt6 = GetTypeOrDefault(field, field + 2, typeIndex);
		int rt7 = GetTypeOrDefault(field, field + height + 2, typeIndex);
		int rt8 = GetTypeOrDefault(field, field + height_2 + 2, typeIndex);

		Vector4 mix;
		mix.x = (lb + 2 * lb1 + 2 * l + 4 * l1 + lb3 + 2 * lb2 + 2 * l3 + 4 * l2 + rt + 2 * c0 + 2 * rt1 + 4 * c1 + rt2 + 2 * r + 2 * c2 + 4 * c) / 36f;
		mix.y = (lb1 + 2 * lb2 + 2 * l1 + 4 * l2 + lb4 + 2 * lb3 + 2 * l4 + 4 * l3 + rt1 + 2 * r + 2 * c1 + 4 * c + rt3 + 2 * rt2 + 2 * c3 + 4 * c2) / 36f;
		mix.z = (l + 2 * l1 + 2 * c0 + 4 * c1 + l3 + 2 * l2 + 2 * c2 + 4 * c + rt4 + 2 * rt5 + 2 * rt + 4 * rt1 + rt7 + 2 * rt6 + 2 * rt2 + 4 * r) / 36f;
		mix.w = (l1 + 2 * l2 + 2 * c1 + 4 * c + l4 + 2 * l3 + 2 * c3 + 4 * c2 + rt5 + 2 * rt6 + 2 * rt1 + 4 * r + rt8 + 2 * rt7 + 2 * rt3 + 4 * rt2) / 36f;
		return mix;
	}
}
