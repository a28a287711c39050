// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): the state an Animator layer is in.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly int _shortNameHash;

        /// <summary>
        /// Unity's struct has no public constructor; this stub adds one.
        /// </summary>
        public AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime)
        {
            this.fullPathHash = fullPathHash;
            _shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
        }

        public int fullPathHash { get; }

        public float normalizedTime { get; }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == _shortNameHash;
        }
    }
}
