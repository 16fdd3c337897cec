// Replacement for the host application's sequence engine (Aurora.Api): the steps added to a
// SequenceBuilder run one at a time on their own thread, from Init along the flows, until the flow
// reaches Final.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Aurora.Api
{
    public class SequenceActionResult { }

    public static class SequenceAction
    {
        public static SequenceActionResult Ok() => new SequenceActionResult();
    }

    public delegate SequenceActionResult DoAction(SequenceContext context, string id, SequenceActionResult param);

    /// <summary>Gets the ids of the step's outgoing flows and returns the one to take.</summary>
    public delegate string DoDecision(SequenceContext context, string id, ICollection<string> branches, SequenceActionResult param);

    public class SequenceContext
    {
        internal readonly ManualResetEventSlim StopEvent = new ManualResetEventSlim();
        public IDeviceEntry Devices { get; internal set; }
        public bool Stopped => StopEvent.IsSet;
    }

    /// <summary>A step of a builder, or (as the result of >) a chain of steps for Flows.</summary>
    public class SequenceStep
    {
        internal string Id;
        internal DoAction Action;
        internal DoDecision Decision;
        internal readonly List<string> Next = new List<string>();
        internal List<SequenceStep> Chain;

        public static SequenceStep operator >(SequenceStep a, SequenceStep b)
        {
            var chain = new List<SequenceStep>(a.Chain ?? new List<SequenceStep> { a });
            chain.AddRange(b.Chain ?? new List<SequenceStep> { b });
            return new SequenceStep { Chain = chain };
        }

        public static SequenceStep operator <(SequenceStep a, SequenceStep b) => b > a;
    }

    public class SequenceBuilder
    {
        private static readonly Logger Log = new Logger("Sequence");
        private readonly Dictionary<string, SequenceStep> _steps = new Dictionary<string, SequenceStep>();
        private readonly int _sleepTimeMS;
        private readonly bool _hasLoop;
        private readonly LogLevel _logLevel;
        private Action<SequenceContext> _onStopped;
        private Action<SequenceContext, string> _onForceError;
        private SequenceContext _context;

        /// <summary>
        /// sleepTimeMS is the pause between passes (a pass ends when the flow returns to a step
        /// already run in it); only with hasLoop may the flow return to a step at all.
        /// </summary>
        public SequenceBuilder(int sleepTimeMS, bool hasLoop, LogLevel logLevel)
        {
            _sleepTimeMS = sleepTimeMS;
            _hasLoop = hasLoop;
            _logLevel = logLevel;
            Init = Add(new SequenceStep { Id = "#INIT#" });
            Final = Add(new SequenceStep { Id = "#FINAL#" });
        }

        public SequenceStep Init { get; }
        public SequenceStep Final { get; }
        public SequenceStep this[string id] => _steps[id];

        private SequenceStep Add(SequenceStep step)
        {
            _steps[step.Id] = step;
            return step;
        }

        // The last argument (false at every call site) is not used by this engine.
        public void AddAction(string id, DoAction action, bool flag) => Add(new SequenceStep { Id = id, Action = action });
        public void AddDecision(string id, DoDecision decision, bool flag) => Add(new SequenceStep { Id = id, Decision = decision });

        /// <summary>Adds a flow from each step of the chain to the step after it.</summary>
        public void Flows(SequenceStep chain)
        {
            for (int i = 1; i < chain.Chain.Count; i++)
                chain.Chain[i - 1].Next.Add(chain.Chain[i].Id);
        }

        /// <summary>Called when the flow reaches Final (handlers add up).</summary>
        public void OnStopped(Action<SequenceContext> action) => _onStopped += action;
        /// <summary>Called with the message when a step throws or a flow is missing; the run ends.</summary>
        public void OnForceError(Action<SequenceContext, string> action) => _onForceError += action;

        /// <summary>Host side: runs the sequence on its own thread with the given devices.</summary>
        public void Start(IDeviceEntry devices)
        {
            _context = new SequenceContext { Devices = devices };
            var context = _context;
            new Thread(() => Run(context)) { IsBackground = true, Name = "Sequence" }.Start();
        }

        /// <summary>Host side: sets Stopped; the run ends when the sequence's flow reaches Final.</summary>
        public void Stop() => _context?.StopEvent.Set();

        private void Run(SequenceContext context)
        {
            var step = Init;
            var result = SequenceAction.Ok();
            var pass = new HashSet<string>();
            try
            {
                while (step != Final)
                {
                    string next;
                    if (step.Decision != null)
                        next = step.Decision(context, step.Id, step.Next.ToArray(), result);
                    else
                    {
                        if (step.Action != null)
                            result = step.Action(context, step.Id, result);
                        next = step.Next.Count == 1 ? step.Next[0] : null;
                    }
                    if (next == null || !step.Next.Contains(next))
                        throw new InvalidOperationException("no flow from '" + step.Id + "' to '" + next + "'");
                    if (!pass.Add(next))
                    {
                        if (!_hasLoop)
                            throw new InvalidOperationException("'" + next + "' runs again in a sequence without loop");
                        pass.Clear();
                        pass.Add(next);
                        context.StopEvent.Wait(_sleepTimeMS);
                    }
                    if (_logLevel == LogLevel.VERBOSE)
                        Log.V(step.Id + " -> " + next, "Run");
                    step = _steps[next];
                }
            }
            catch (Exception e)
            {
                Log.E(e.Message, "Run");
                _onForceError?.Invoke(context, e.Message);
                return;
            }
            _onStopped?.Invoke(context);
        }
    }
}
