// Stand-in for the game's hook surface (plain stand-in of the On.* and IL.* classes that hook
// generation makes for the game): each hookable method runs through its chain of hooks, the last
// added outermost, each handler getting orig; an IL hook is applied through MonoMod.
using System;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace On
{
    /// <summary>
    /// In this stub a hook acts only on calls that go through these Invoke helpers, and the chain
    /// is rebuilt on every call; the On events made by MonoMod hook generation detour the method
    /// itself as soon as a handler is added, so every caller of that method sees the hook.
    /// </summary>
    internal static class HookChain
    {
        internal static TOrig Build<THook, TOrig>(THook hooks, TOrig orig, Func<THook, TOrig, TOrig> wrap) where THook : Delegate
        {
            foreach (var hook in hooks?.GetInvocationList() ?? new Delegate[0])
            {
                orig = wrap((THook)hook, orig);
            }
            return orig;
        }
    }
}

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_OnSkillActivated(global::RoR2.CharacterBody self, global::RoR2.GenericSkill skill);
        public delegate void hook_OnSkillActivated(orig_OnSkillActivated orig, global::RoR2.CharacterBody self, global::RoR2.GenericSkill skill);
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);

        public static event hook_OnSkillActivated OnSkillActivated;
        public static event hook_RecalculateStats RecalculateStats;

        internal static void Invoke(global::RoR2.CharacterBody self, global::RoR2.GenericSkill skill, orig_OnSkillActivated orig) =>
            HookChain.Build(OnSkillActivated, orig, (hook, next) => (s, k) => hook(next, s, k))(self, skill);

        internal static void Invoke(global::RoR2.CharacterBody self, orig_RecalculateStats orig) =>
            HookChain.Build(RecalculateStats, orig, (hook, next) => s => hook(next, s))(self);
    }
}

namespace On.EntityStates.MinorConstruct
{
    public static class BaseHideState
    {
        public delegate void orig_OnExit(global::EntityStates.MinorConstruct.BaseHideState self);
        public delegate void hook_OnExit(orig_OnExit orig, global::EntityStates.MinorConstruct.BaseHideState self);

        public static event hook_OnExit OnExit;

        internal static void Invoke(global::EntityStates.MinorConstruct.BaseHideState self, orig_OnExit orig) =>
            HookChain.Build(OnExit, orig, (hook, next) => s => hook(next, s))(self);
    }

    public static class Hidden
    {
        public delegate void orig_OnEnter(global::EntityStates.MinorConstruct.Hidden self);
        public delegate void hook_OnEnter(orig_OnEnter orig, global::EntityStates.MinorConstruct.Hidden self);
        public delegate void orig_FixedUpdate(global::EntityStates.MinorConstruct.Hidden self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::EntityStates.MinorConstruct.Hidden self);
        public delegate void orig_OnExit(global::EntityStates.MinorConstruct.Hidden self);
        public delegate void hook_OnExit(orig_OnExit orig, global::EntityStates.MinorConstruct.Hidden self);

        public static event hook_OnEnter OnEnter;
        public static event hook_FixedUpdate FixedUpdate;
        public static event hook_OnExit OnExit;

        internal static void InvokeOnEnter(global::EntityStates.MinorConstruct.Hidden self, orig_OnEnter orig) =>
            HookChain.Build(OnEnter, orig, (hook, next) => s => hook(next, s))(self);

        internal static void InvokeFixedUpdate(global::EntityStates.MinorConstruct.Hidden self, orig_FixedUpdate orig) =>
            HookChain.Build(FixedUpdate, orig, (hook, next) => s => hook(next, s))(self);

        internal static void InvokeOnExit(global::EntityStates.MinorConstruct.Hidden self, orig_OnExit orig) =>
            HookChain.Build(OnExit, orig, (hook, next) => s => hook(next, s))(self);
    }

    public static class Revealed
    {
        public delegate void orig_FixedUpdate(global::EntityStates.MinorConstruct.Revealed self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::EntityStates.MinorConstruct.Revealed self);

        public static event hook_FixedUpdate FixedUpdate;

        internal static void Invoke(global::EntityStates.MinorConstruct.Revealed self, orig_FixedUpdate orig) =>
            HookChain.Build(FixedUpdate, orig, (hook, next) => s => hook(next, s))(self);
    }
}

namespace IL.RoR2.Orbs
{
    public static class MicroMissileOrb
    {
        /// <summary>
        /// Rewrites MicroMissileOrb.Begin for real while the manipulator is subscribed.
        /// </summary>
        public static event ILContext.Manipulator Begin
        {
            add => ILHooks.Add(typeof(global::RoR2.Orbs.MicroMissileOrb).GetMethod(nameof(Begin)), value);
            remove => ILHooks.Remove(typeof(global::RoR2.Orbs.MicroMissileOrb).GetMethod(nameof(Begin)), value);
        }
    }
}
