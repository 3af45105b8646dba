// Stand-in for MonoMod (RuntimeDetour's Hook and the Cil ILContext/ILCursor): its detours are made
// by Harmony and its IL is shown as Mono.Cecil instructions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Mono.Cecil.Cil;
using SRE = System.Reflection.Emit;

namespace MonoMod.RuntimeDetour {
    public class Hook : IDisposable {
        internal static readonly Harmony Harmony = new("monomod.standin");
        static readonly Dictionary<MethodBase, List<Hook>> chains = [];
        static readonly Dictionary<Type, Func<Func<object[], object>, Delegate>> origs = [];
        [ThreadStatic] static bool passThrough;
        readonly MethodBase From;
        readonly Delegate To;

        public Hook(MethodBase from, Delegate to) {
            From = from ?? throw new ArgumentNullException(nameof(from));
            To = to;
            Apply();
        }

        public Hook(MethodBase from, MethodInfo to)
            : this(from, to.CreateDelegate(Expression.GetDelegateType([.. to.GetParameters().Select(p => p.ParameterType), to.ReturnType]))) { }

        public void Apply() {
            if (!chains.TryGetValue(From, out var chain)) {
                chains[From] = chain = [];
                var prefix = From is MethodInfo m && m.ReturnType != typeof(void) ? nameof(Prefix) : nameof(VoidPrefix);
                Harmony.Patch(From, prefix: new HarmonyMethod(typeof(Hook), prefix));
            }
            if (!chain.Contains(this)) chain.Add(this);
        }

        /// <summary>
        /// Free only drops this hook from the chain. The Harmony prefix stays on the method and,
        /// once the chain is empty, runs the original body by reflection, whereas MonoMod's Free
        /// undoes the detour.
        /// </summary>
        public void Free() => chains[From].Remove(this);
        public void Dispose() => Free();

        // An On. event's handler hooks the method named as the event on the type of its self parameter.
        internal static void Add(Delegate hook, [CallerMemberName] string name = null) {
            var type = hook.GetType().GetMethod("Invoke").GetParameters()[1].ParameterType;
            // The target is found by name alone, so a type with overloads of that name makes
            // GetMethod throw AmbiguousMatchException. MonoMod's generated events each bind one
            // exact overload.
            new Hook(name == "ctor" ? type.GetConstructors()[0] : type.GetMethod(name), hook);
        }

        internal static void Remove(Delegate hook) => chains.Values.SelectMany(c => c).LastOrDefault(h => h.To.Equals(hook))?.Free();

        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result) {
            if (passThrough) {
                passThrough = false;
                return true;
            }
            Hook[] hooks = [.. chains[__originalMethod]];
            __result = Call(__originalMethod, hooks, hooks.Length - 1, [__instance, .. __args]);
            return false;
        }

        static bool VoidPrefix(MethodBase __originalMethod, object __instance, object[] __args) {
            object result = null;
            return Prefix(__originalMethod, __instance, __args, ref result);
        }

        // Runs hook i with an orig (compiled once per type) that calls hook i - 1, the oldest calling the original body.
        static object Call(MethodBase method, Hook[] hooks, int i, object[] args) {
            const BindingFlags flags = BindingFlags.DoNotWrapExceptions;
            if (i < 0) {
                passThrough = true;
                return method.Invoke(args[0], flags, null, args[1..], null);
            }
            var to = hooks[i].To;
            var type = to.Method.GetParameters()[0].ParameterType;
            if (!origs.TryGetValue(type, out var orig)) {
                var invoke = type.GetMethod("Invoke");
                var next = Expression.Parameter(typeof(Func<object[], object>));
                var ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                Expression body = Expression.Invoke(next, Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
                if (invoke.ReturnType != typeof(void)) body = Expression.Convert(body, invoke.ReturnType);
                origs[type] = orig = Expression.Lambda<Func<Func<object[], object>, Delegate>>(Expression.Lambda(type, body, ps), next).Compile();
            }
            return to.Method.Invoke(to.Target, flags, null, [orig(a => Call(method, hooks, i - 1, a)), .. args], null);
        }
    }
}

namespace MonoMod.Cil {
    public enum MoveType { Before, After }

    public class ILContext {
        public delegate void Manipulator(ILContext il);
        static readonly Dictionary<MethodBase, List<Manipulator>> manipulators = [];
        static readonly Dictionary<short, OpCode> toCecil = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        static readonly Dictionary<short, SRE.OpCode> toEmit = typeof(SRE.OpCodes).GetFields().Select(f => (SRE.OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        internal static readonly List<Delegate> Delegates = [];
        readonly Dictionary<Instruction, CodeInstruction> originals = [];
        public readonly List<Instruction> Instrs = [];

        ILContext(IEnumerable<CodeInstruction> codes) {
            foreach (var code in codes) {
                var instr = Create(code.opcode, code.operand);
                originals[instr] = code;
                Instrs.Add(instr);
            }
        }

        internal static Instruction Create(SRE.OpCode opcode, object operand) {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = toCecil[opcode.Value];
            instr.Operand = operand;
            return instr;
        }

        internal static void Change(MethodBase method, Manipulator manipulator, bool add) {
            if (!manipulators.TryGetValue(method, out var list)) manipulators[method] = list = [];
            if (add) list.Add(manipulator); else list.Remove(manipulator);
            var harmony = RuntimeDetour.Hook.Harmony;
            harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
            if (list.Count > 0) harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ILContext), nameof(Transpiler)));
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> codes, MethodBase original) {
            var il = new ILContext(codes);
            foreach (var manipulator in manipulators[original]) manipulator(il);
            return il.Instrs.Select(instr => il.originals.GetValueOrDefault(instr) ?? new CodeInstruction(toEmit[instr.OpCode.Value], instr.Operand));
        }
    }

    public class ILCursor(ILContext context) {
        public int Index;

        public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) {
            var instrs = context.Instrs;
            for (var i = Index; i + predicates.Length <= instrs.Count; i++) {
                if (predicates.Select((p, j) => p(instrs[i + j])).All(x => x)) {
                    Index = moveType == MoveType.After ? i + predicates.Length : i;
                    return this;
                }
            }
            throw new KeyNotFoundException("No match for the IL pattern.");
        }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));

        ILCursor Insert(Instruction instr) {
            context.Instrs.Insert(Index++, instr);
            return this;
        }

        // Calls the kept delegate through an invoker that takes the stacked arguments and its index.
        public int EmitDelegate<T>(T cb) where T : Delegate {
            var index = ILContext.Delegates.Count;
            ILContext.Delegates.Add(cb);
            var types = typeof(T).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
            Insert(ILContext.Create(SRE.OpCodes.Ldc_I4, index));
            // Only delegates with three parameters and no result work here: the three-argument
            // Invoke cannot be made generic over any other count, and the cast to Action fails for
            // a delegate with a result. MonoMod's EmitDelegate takes any delegate shape.
            Insert(ILContext.Create(SRE.OpCodes.Call, typeof(ILCursor).GetMethod(nameof(Invoke)).MakeGenericMethod(types)));
            return index;
        }

        public static void Invoke<A, B, C>(A a, B b, C c, int index) => ((Action<A, B, C>)ILContext.Delegates[index])(a, b, c);
    }

    public static class ILPatternMatchingExt {
        public static bool MatchCallvirt<T>(this Instruction instr, string name) =>
            instr.OpCode == OpCodes.Callvirt && instr.Operand is MethodBase m && m.DeclaringType == typeof(T) && m.Name == name;
    }
}
