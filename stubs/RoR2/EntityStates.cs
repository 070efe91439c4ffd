// Stand-in for the game (plain stand-in, not the game's code): a minimal entity state machine and
// the minor construct's hide and reveal states, each hookable method run through its On hook.
using UnityEngine;
using RoR2;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string initialStateType;
        public EntityStates.EntityState state;

        void Start() => SetNextState((EntityStates.EntityState)System.Activator.CreateInstance(System.Type.GetType(initialStateType, true)));

        void FixedUpdate() => state?.FixedUpdate();

        public void SetNextState(EntityStates.EntityState newState)
        {
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();

        public virtual void OnEnter()
        {
        }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;

        public virtual void OnExit()
        {
        }

        internal void SetHurtBoxes(bool on)
        {
            foreach (var hurtBox in characterBody.modelLocator.modelTransform.GetComponent<HurtBoxGroup>().hurtBoxes)
            {
                hurtBox.enabled = on;
            }
        }
    }
}

namespace EntityStates.MinorConstruct
{
    /// <summary>
    /// Leaving a hide state turns the hurt boxes back on.
    /// </summary>
    public class BaseHideState : EntityState
    {
        public override void OnExit() => On.EntityStates.MinorConstruct.BaseHideState.Invoke(this, self => self.SetHurtBoxes(true));
    }

    /// <summary>
    /// The construct hides with its hurt boxes off, and shows itself after a second.
    /// </summary>
    public class Hidden : BaseHideState
    {
        public override void OnEnter() => On.EntityStates.MinorConstruct.Hidden.InvokeOnEnter(this, self => self.SetHurtBoxes(false));

        public override void FixedUpdate() => On.EntityStates.MinorConstruct.Hidden.InvokeFixedUpdate(this, self => self.Wait());

        public override void OnExit() => On.EntityStates.MinorConstruct.Hidden.InvokeOnExit(this, self => self.ExitBase());

        void Wait()
        {
            base.FixedUpdate();
            if (fixedAge >= 1)
            {
                outer.SetNextState(new Revealed());
            }
        }

        void ExitBase() => base.OnExit();
    }

    /// <summary>
    /// The construct shows itself with its hurt boxes on, and hides again after five seconds.
    /// </summary>
    public class Revealed : EntityState
    {
        public override void OnEnter() => SetHurtBoxes(true);

        public override void FixedUpdate() => On.EntityStates.MinorConstruct.Revealed.Invoke(this, self => self.Wait());

        void Wait()
        {
            base.FixedUpdate();
            if (fixedAge >= 5)
            {
                outer.SetNextState(new Hidden());
            }
        }
    }
}
