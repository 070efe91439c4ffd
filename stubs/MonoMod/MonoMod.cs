// Stand-in for MonoMod (working replacement of MonoMod.Cil): ILContext and ILCursor work over
// real Mono.Cecil instructions, and an IL hook is applied at run time as a Lib.Harmony
// transpiler, so it really changes the hooked method.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
#if NET
using HarmonyLib;
#endif
using Mono.Cecil.Cil;
using MonoMod.Cil;
using Emit = System.Reflection.Emit;

[assembly: InternalsVisibleTo("RoR2")]

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        internal ILContext(List<Instruction> instrs) => Instrs = instrs;

        public List<Instruction> Instrs { get; }
    }

    public enum MoveType
    {
        /// <summary>
        /// The cursor stops before the first matched instruction.
        /// </summary>
        Before
    }

    public class ILCursor
    {
        static readonly List<Delegate> delegates = new List<Delegate>();

        public ILCursor(ILContext context) => Context = context;

        public ILContext Context { get; }

        /// <summary>
        /// The cursor sits before the instruction at this index.
        /// </summary>
        public int Index { get; set; }

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = Index; i + predicates.Length <= Context.Instrs.Count; i++)
            {
                if (predicates.Select((match, k) => match(Context.Instrs[i + k])).All(matched => matched))
                {
                    Index = i;
                    return true;
                }
            }
            return false;
        }

        public ILCursor Emit(OpCode opcode)
        {
            Context.Instrs.Insert(Index++, Instruction.Create(opcode));
            return this;
        }

        /// <summary>
        /// Emits a call of the delegate on the values on the stack: its id is pushed, then a
        /// static method takes the arguments and the id and invokes it.
        /// </summary>
        public void EmitDelegate<T>(T cb) where T : Delegate
        {
            delegates.Add(cb);
            Context.Instrs.Insert(Index++, Instruction.Create(OpCodes.Ldc_I4, delegates.Count - 1));
            var call = Instruction.Create(OpCodes.Nop);
            call.OpCode = OpCodes.Call;
            call.Operand = typeof(ILCursor).GetMethod(nameof(Invoke), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(typeof(T).GetGenericArguments());
            Context.Instrs.Insert(Index++, call);
        }

        static TResult Invoke<T1, T2, TResult>(T1 arg1, T2 arg2, int id) => ((Func<T1, T2, TResult>)delegates[id])(arg1, arg2);
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdcR4(this Instruction instr, float value) => instr.OpCode == OpCodes.Ldc_R4 && instr.Operand is float f && f == value;
    }
}

namespace MonoMod.RuntimeDetour
{
    /// <summary>
    /// Applies the IL manipulators of a method: Harmony hands the method's instructions to a
    /// transpiler, which turns them into Cecil instructions, runs the manipulators and turns the
    /// result back.
    /// </summary>
    internal static class ILHooks
    {
        static readonly Dictionary<MethodBase, List<ILContext.Manipulator>> hooks = new Dictionary<MethodBase, List<ILContext.Manipulator>>();
        static readonly Dictionary<short, OpCode> cecilOpCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        static readonly Dictionary<short, Emit.OpCode> emitOpCodes = typeof(Emit.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (Emit.OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        internal static void Add(MethodBase method, ILContext.Manipulator manipulator)
        {
            if (!hooks.TryGetValue(method, out var list))
            {
                hooks[method] = list = new List<ILContext.Manipulator>();
            }
            list.Add(manipulator);
            Apply(method);
        }

        internal static void Remove(MethodBase method, ILContext.Manipulator manipulator)
        {
            hooks[method].Remove(manipulator);
            Apply(method);
        }

#if NET
        static readonly Harmony harmony = new Harmony("MonoMod.ILHooks");

        static void Apply(MethodBase method)
        {
            harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
            if (hooks[method].Count > 0)
            {
                harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ILHooks).GetMethod(nameof(Transpiler), BindingFlags.Static | BindingFlags.NonPublic)));
            }
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var originals = new Dictionary<Instruction, CodeInstruction>();
            var instrs = new List<Instruction>();
            foreach (var code in instructions)
            {
                var instr = Instruction.Create(OpCodes.Nop);
                instr.OpCode = cecilOpCodes[code.opcode.Value];
                instr.Operand = code.operand;
                originals[instr] = code;
                instrs.Add(instr);
            }
            var context = new ILContext(instrs);
            foreach (var manipulator in hooks[original])
            {
                manipulator(context);
            }
            foreach (var instr in instrs)
            {
                var code = originals.TryGetValue(instr, out var kept) ? kept : new CodeInstruction(Emit.OpCodes.Nop);
                code.opcode = emitOpCodes[instr.OpCode.Value];
                code.operand = instr.Operand;
                yield return code;
            }
        }
#else
        static void Apply(MethodBase method) => throw new PlatformNotSupportedException("IL hooks are applied by the net10.0 build of this stand-in.");
#endif
    }
}
