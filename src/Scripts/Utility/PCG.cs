// PCG32 random numbers from an explicit state, so that the same seed always gives the same values (e.g. per occupant).
public static class PCG
{
    public struct State
    {
        public ulong Value;
        public ulong Increment;
    }

    public static State CreateState(ulong seed, ulong sequence)
    {
        State state = new State { Value = 0, Increment = (sequence << 1) | 1 };
        Next(ref state);
        state.Value += seed;
        Next(ref state);
        return state;
    }

    private static uint Next(ref State state)
    {
        ulong old = state.Value;
        state.Value = unchecked(old * 6364136223846793005UL + state.Increment);
        uint xorShifted = (uint)(((old >> 18) ^ old) >> 27);
        int rotation = (int)(old >> 59);
        return (xorShifted >> rotation) | (xorShifted << (-rotation & 31));
    }

    // A value in [0, 1)
    public static float Fraction(ref State state)
    {
        return (Next(ref state) >> 8) * (1f / (1 << 24));
    }

    public static bool CoinFlip(ref State state)
    {
        return (Next(ref state) & 0x80000000u) != 0;
    }
}
