/*
 * Abstract base for tool states. It stores the RingmenuActions value and the Interactors kinds a
 * state belongs to, plus how it treats negation, single clicks and mouse drags. It declares the
 * interaction and hover hooks that subclasses implement.
 */
namespace Assets.Scripts.Systems.InteractionStates
{
    public abstract class InteractionState
    {
        public readonly RingmenuActions RingmenuAction;
        public readonly Interactors Interactors;

        public readonly bool HasNegationState;
        public readonly bool ToggleNegationState;
        public readonly bool SingleClickMode;
        /// <summary>
        /// Both constructors end in the full one, which sets this from its argument; it is true
        /// when that argument is omitted.
        /// </summary>
        public readonly bool IgnoreMouseDrag = true;

        public abstract void HandleNegation(World world, bool negate);

        public abstract void Interaction(World world);

        public abstract void MarkHoverOccupantsForDragging(World world);

        public abstract void MarkHoverOccupantsForSingleClick(World world);
        /// <summary>
        /// Short form: no negation state, no toggling, single-click mode on and mouse drag ignored.
        /// </summary>
        protected InteractionState(Interactors interactors, RingmenuActions actions) : this(interactors, actions, false, false, true, true)
        {
        }

        protected InteractionState(Interactors interactors, RingmenuActions actions, bool hasNegationState, bool toggleState, bool singleClickMode, bool ignoreMouseDrag = true)
        {
            RingmenuAction = actions;
            Interactors = interactors;
            HasNegationState = hasNegationState;
            this.ToggleNegationState = toggleState;
            this.SingleClickMode = singleClickMode;
            IgnoreMouseDrag = ignoreMouseDrag;
        }

        /// <summary>
        /// The lifecycle hooks are empty by default, so subclasses override only the ones they
        /// need.
        /// </summary>
        public virtual void StateEnter(World world)
        {
        }

        public virtual void StateLeave(World world)
        {
        }

        public virtual void StateBeforeWorldReset(World world)
        {
        }

        public virtual void StateAfterReset(World world)
        {
        }
    }
}
