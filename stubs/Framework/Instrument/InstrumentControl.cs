// Stand-in for the instrument and its driver: a simulated instrument that answers from a device
// file that the user writes (README, "The device file"). It holds no answer of its own: replies,
// events, signal blocks, monitor values, trace text, diagnostic data, state machines and cosy
// lists all come from the file. Data a command causes reaches the On... events in the file's order,
// on the instrument's own thread; an event counts for a wait as soon as it is raised.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Agilent.LabDeviceToolkit.IO
{
    public class InstrumentControl
    {
        /// <summary>A device-file rule that answers a command: module, command pattern, answer.</summary>
        private class CommandRule
        {
            public string Keyword;
            public string Module;
            public Regex Command;
            public string Answer;
            public int Used;
            /// <summary>"after": milliseconds after the command; "turn": only the n-th time (0: each time); "from": the sending module.</summary>
            public int Delay;
            public int Turn;
            public string From;
            public readonly Dictionary<LC1100Module, int> Sent = new Dictionary<LC1100Module, int>();
        }

        /// <summary>An event that was raised, and how many outbox items were queued before it.</summary>
        private class RaisedEvent
        {
            public LC1100Module Module;
            public LCEventData Data;
            public long Before;
        }

        private readonly List<CommandRule> rules = new List<CommandRule>();
        private readonly Dictionary<string, List<DeviceRule>> states = new Dictionary<string, List<DeviceRule>>();
        private readonly Dictionary<string, int> stateUsed = new Dictionary<string, int>();
        private readonly List<RaisedEvent> events = new List<RaisedEvent>();
        private readonly Dictionary<LC1100Module, int> waitFrom = new Dictionary<LC1100Module, int>();
        private readonly BlockingCollection<Action> outbox = new BlockingCollection<Action>();
        private readonly Thread worker;
        private long queued, delivered;
        /// <summary>Counts the tests' ends: streams and later data of an earlier test are dropped.</summary>
        private int streams;

        public InstrumentControl(DeviceFile file)
        {
            foreach (DeviceRule r in file.Rules("module"))
                Modules.Add(new LC1100Module(r.Words[0], r.Words.Length > 1 ? r.Words[1] : "", r.Words.Length > 2 ? r.Words[2] : ""));
            foreach (DeviceRule line in file.Rules("reply", "event", "signal", "stream", "actual", "trace", "diag", "after"))
            {
                DeviceRule r = line;
                int delay = 0;
                if (r.Keyword == "after" && r.Words.Length > 1)
                {
                    delay = int.Parse(r.Words[0], CultureInfo.InvariantCulture);
                    r = DeviceFile.Parse(new[] { r.Rest.Substring(r.Words[0].Length) }).Rules(r.Words[1].ToLowerInvariant())[0];
                }
                string keyword = r.Keyword;
                int arrow = r.Rest.IndexOf("=>", StringComparison.Ordinal);
                if (r.Words.Length < 2 || arrow < 0)
                    throw new FormatException("Device file: " + keyword + " " + r.Rest + " (expected: " + keyword + " <module> <command> => <answer>)");
                string module = r.Words[0];
                string command = r.Rest.Substring(module.Length, arrow - module.Length).Trim();
                Match answer = Regex.Match(r.Rest.Substring(arrow + 2).Trim(), "^(?:turn\\s+(\\d+)\\s+)?(?:from\\s+(\\S+)\\s+)?(.*)$", RegexOptions.IgnoreCase);
                rules.Add(new CommandRule
                {
                    Keyword = keyword, Module = module, Command = Pattern(command), Answer = answer.Groups[3].Value, Delay = delay,
                    Turn = answer.Groups[1].Success ? int.Parse(answer.Groups[1].Value, CultureInfo.InvariantCulture) : 0,
                    From = answer.Groups[2].Success ? answer.Groups[2].Value : null
                });
            }
            foreach (DeviceRule r in file.Rules("state"))
            {
                string key = (r.Words[0] + " " + r.Words[1]).ToUpperInvariant();
                if (!states.ContainsKey(key))
                    states[key] = new List<DeviceRule>();
                states[key].Add(r);
            }
            foreach (DeviceRule r in file.Rules("cosy"))
            {
                CosyList list = CosyLists[long.Parse(r.Words[0], CultureInfo.InvariantCulture)];
                list.Lines = list.Lines.Concat(new[] { r.Rest.Substring(r.Words[0].Length).Trim() }).ToArray();
            }
            worker = new Thread(() =>
            {
                foreach (Action send in outbox.GetConsumingEnumerable())
                {
                    send();
                    lock (events)
                    {
                        delivered++;
                        Monitor.PulseAll(events);
                    }
                }
            });
            worker.IsBackground = true;
            worker.Name = "Simulated instrument";
            worker.Start();
        }

        public List<LC1100Module> Modules { get; } = new List<LC1100Module>();

        public CosyListCollection CosyLists { get { return cosyLists ?? (cosyLists = new CosyListCollection(this)); } }
        private CosyListCollection cosyLists;

        public event EventHandler<ComponentDataEventArgs> OnEvent;
        public event EventHandler<ComponentDataEventArgs> OnSignalData;
        public event EventHandler<ComponentDataEventArgs> OnActual;
        public event EventHandler<ComponentDataEventArgs> OnTrace;

        public LCReplyData SendCommand(LC1100Module module, string command)
        {
            return SendCommandEx(module, command, null);
        }

        /// <summary>Sends a command; text it causes comes back on the named channel.</summary>
        public LCReplyData SendCommandEx(LC1100Module module, string command, string channel)
        {
            if (module == null)
                return new LCReplyData { Type = LCReplyData.ReplyType.Error, CodeDescription = "No module to send \"" + command + "\" to" };
            command = command.Trim();
            lock (events)
                waitFrom[module] = events.Count;
            LCReplyData reply = new LCReplyData();
            CommandRule answer = Next("reply", module, command);
            if (answer != null)
                reply = Reply(answer.Answer);
            CommandRule diag = Next("diag", module, command);
            if (diag != null)
                reply.AdditionalLabDeviceData = Diag(module, diag.Answer);
            if (reply.Type == LCReplyData.ReplyType.Error)
                return reply;
            Match raise = Regex.Match(command, "^~ev\\s+\"?([^\",]*)\"?\\s*,\\s*([^,\\s]+)\\s*(?:,(.*))?$", RegexOptions.IgnoreCase);
            if (raise.Success)
                Raise(module, new LCEventData { EventType = raise.Groups[1].Value, Code = raise.Groups[2].Value, Param = raise.Groups[3].Value.Trim() });
            List<CommandRule> later = new List<CommandRule>();
            foreach (CommandRule r in rules.Where(r => r.Keyword != "reply" && r.Keyword != "diag" && Applies(r, module, command) && InTurn(r, module)))
            {
                if (r.Delay > 0)
                    later.Add(r);
                else
                    Send(r, module, channel);
            }
            if (later.Count > 0)
                Later(later, module, channel);
            return reply;
        }

        /// <summary>Raises a rule's data as coming from the module (or from the rule's "from" module).</summary>
        private void Send(CommandRule r, LC1100Module module, string channel)
        {
            if (r.From != null)
                module = Modules.FirstOrDefault(m => Names(r.From, m)) ?? module;
            if (r.Keyword == "event")
                Raise(module, Event(r.Answer));
            else if (r.Keyword == "signal")
                Post(module, Signal(r.Answer));
            else if (r.Keyword == "stream")
                Stream(module, Signal(r.Answer));
            else if (r.Keyword == "actual")
            {
                LCActualsData actuals = new LCActualsData();
                actuals.Lines.AddRange(Unescape(r.Answer).Split('\n'));
                Post(module, actuals);
            }
            else if (r.Keyword == "trace")
                Post(module, new LCUnparsedStringData { ChannelName = channel ?? "", Data = Unescape(r.Answer) });
        }

        /// <summary>True when the rule fires this time: always, or on its turn's command to that module.</summary>
        private static bool InTurn(CommandRule r, LC1100Module module)
        {
            if (r.Turn == 0)
                return true;
            lock (r.Sent)
            {
                r.Sent.TryGetValue(module, out int sent);
                r.Sent[module] = ++sent;
                return sent == r.Turn;
            }
        }

        /// <summary>Raises "after" rules their milliseconds after the command, in file order; dropped when the test ends.</summary>
        private void Later(List<CommandRule> later, LC1100Module module, string channel)
        {
            int started = streams;
            Thread timer = new Thread(() =>
            {
                System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
                foreach (CommandRule r in later.OrderBy(r => r.Delay))
                {
                    long wait = r.Delay - clock.ElapsedMilliseconds;
                    if (wait > 0)
                        Thread.Sleep((int)wait);
                    if (started != Volatile.Read(ref streams))
                        return;
                    Send(r, module, channel);
                }
            });
            timer.IsBackground = true;
            timer.Start();
        }

        /// <summary>Sends a command and waits (ms) for one of the events; the reply carries it.</summary>
        public LCReplyData SendAndWaitForEvent(LC1100Module module, string command, int timeout, bool flag, params string[] eventCodes)
        {
            LCReplyData reply = SendCommand(module, command);
            if (reply.IsAcceptedCommand)
                reply.AdditionalLabDeviceData = WaitForEvent(module, timeout, flag, eventCodes);
            return reply;
        }

        /// <summary>
        /// Waits (ms) for one of the events from the module, counting those that came since the
        /// last command to it; null when none came in time. Outside the instrument's own thread,
        /// the data sent before the event reaches its handlers first.
        /// </summary>
        public LCEventData WaitForEvent(LC1100Module module, int timeout, bool flag, params string[] eventCodes)
        {
            if (module == null)
                return null;
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            lock (events)
            {
                while (true)
                {
                    int from = waitFrom.TryGetValue(module, out int f) ? f : events.Count;
                    for (int i = from; i < events.Count; i++)
                        if (events[i].Module == module && eventCodes.Any(c => events[i].Data.Matches(c)))
                        {
                            waitFrom[module] = i + 1;
                            TimeSpan wait;
                            while (Thread.CurrentThread != worker && delivered < events[i].Before && (wait = end - DateTime.Now) > TimeSpan.Zero)
                                Monitor.Wait(events, wait);
                            return events[i].Data;
                        }
                    waitFrom[module] = events.Count;
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(events, left);
                }
            }
        }

        /// <summary>Waits until the data that commands caused so far is delivered; running streams stop.</summary>
        internal void Drain()
        {
            Interlocked.Increment(ref streams);
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Enqueue(done.Set);
                done.Wait(TimeSpan.FromSeconds(10));
            }
        }

        public bool OpenChannel(LC1100Module module, string channel)
        {
            return true;
        }

        public void CloseChannel(LC1100Module module, string channel)
        {
        }

        /// <summary>The state of a module's state machine (the device file's state rules, in turn).</summary>
        public LCEventData LookupStateMachine(LC1100Module module, string machine)
        {
            DeviceRule rule = State(module, machine, true);
            if (rule == null)
                return new LCEventData { EventType = "ST" };
            return new LCEventData { EventType = "ST", Code = rule.Words[2], CodeDescription = string.Join(" ", rule.Words.Skip(3)) };
        }

        /// <summary>The current state of each of the module's state machines.</summary>
        public List<LCEventData> GetStateMachineList(LC1100Module module)
        {
            List<LCEventData> list = new List<LCEventData>();
            foreach (List<DeviceRule> machine in states.Values)
                if (Names(machine[0].Words[0], module))
                {
                    DeviceRule rule = State(module, machine[0].Words[1], false);
                    list.Add(new LCEventData { EventType = "ST", Code = rule.Words[2], CodeDescription = string.Join(" ", rule.Words.Skip(3)) });
                }
            return list;
        }

        private DeviceRule State(LC1100Module module, string machine, bool move)
        {
            if (module == null)
                return null;
            foreach (KeyValuePair<string, List<DeviceRule>> s in states)
            {
                List<DeviceRule> list = s.Value;
                if (!Names(list[0].Words[0], module) || !string.Equals(list[0].Words[1], machine, StringComparison.OrdinalIgnoreCase))
                    continue;
                lock (stateUsed)
                {
                    stateUsed.TryGetValue(s.Key, out int used);
                    if (move)
                        stateUsed[s.Key] = used + 1;
                    return list[Math.Min(used, list.Count - 1)];
                }
            }
            return null;
        }

        /// <summary>Records the event for waits at once; its handlers get it after the data sent before it.</summary>
        private void Raise(LC1100Module module, LCEventData data)
        {
            data.ModuleType = module.ModuleType;
            lock (events)
            {
                events.Add(new RaisedEvent { Module = module, Data = data, Before = queued });
                Monitor.PulseAll(events);
                Enqueue(() => OnEvent?.Invoke(this, new ComponentDataEventArgs(data)));
            }
        }

        private void Enqueue(Action send)
        {
            lock (events)
            {
                queued++;
                outbox.Add(send);
            }
        }

        private void Post(LC1100Module module, LCLabDeviceData data)
        {
            data.ModuleType = module.ModuleType;
            Enqueue(() =>
            {
                EventHandler<ComponentDataEventArgs> handler = data is LCSignalData ? OnSignalData : data is LCActualsData ? OnActual : OnTrace;
                handler?.Invoke(this, new ComponentDataEventArgs(data));
            });
        }

        /// <summary>Sends a signal's points in real time: one point each interval, each as a block of its own.</summary>
        private void Stream(LC1100Module module, LCSignalData signal)
        {
            int started = streams;
            Thread sender = new Thread(() =>
            {
                foreach (double point in signal.DataPoints)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(signal.Interval));
                    if (started != Volatile.Read(ref streams))
                        return;
                    Post(module, new LCSignalData { SignalID = signal.SignalID, Interval = signal.Interval, Scale = signal.Scale, RecordType = signal.RecordType, DataPoints = new List<double> { point } });
                }
            });
            sender.IsBackground = true;
            sender.Start();
        }

        /// <summary>The next rule of that keyword for the command: rules answer in turn, the last stays.</summary>
        private CommandRule Next(string keyword, LC1100Module module, string command)
        {
            List<CommandRule> found = rules.Where(r => r.Keyword == keyword && Applies(r, module, command)).ToList();
            if (found.Count == 0)
                return null;
            lock (found[0])
            {
                CommandRule rule = found[Math.Min(found[0].Used, found.Count - 1)];
                found[0].Used++;
                return rule;
            }
        }

        private static bool Applies(CommandRule rule, LC1100Module module, string command)
        {
            return Names(rule.Module, module) && rule.Command.IsMatch(command);
        }

        private static bool Names(string name, LC1100Module module)
        {
            return name == "*" || string.Equals(name, module.ModuleType, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, module.SerialNumber, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A command pattern: case and runs of spaces don't count, * stands for any text.</summary>
        private static Regex Pattern(string command)
        {
            string[] parts = Regex.Split(command.Trim(), "\\s+").Select(p => string.Join(".*", p.Split('*').Select(Regex.Escape))).ToArray();
            return new Regex("^" + string.Join("\\s+", parts) + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>A reply: "ERROR [code] [description]" rejects the command, else it is the data.</summary>
        private static LCReplyData Reply(string text)
        {
            Match error = Regex.Match(text, "^ERROR(?:\\s+(\\d+))?\\s*(.*)$", RegexOptions.IgnoreCase);
            if (error.Success)
                return new LCReplyData
                {
                    Type = LCReplyData.ReplyType.Error,
                    CodeNumber = error.Groups[1].Success ? int.Parse(error.Groups[1].Value, CultureInfo.InvariantCulture) : 0,
                    CodeDescription = error.Groups[2].Value
                };
            return new LCReplyData { Type = text.Length > 0 ? LCReplyData.ReplyType.Data : LCReplyData.ReplyType.AcceptedCommand, Reply = text };
        }

        /// <summary>An event: "type code[,parameters] [description]".</summary>
        private static LCEventData Event(string text)
        {
            string[] words = text.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string[] code = words.Length > 1 ? words[1].Split(new[] { ',' }, 2) : new[] { "" };
            return new LCEventData
            {
                EventType = words[0],
                Code = code[0],
                Param = code.Length > 1 ? code[1] : "",
                CodeDescription = words.Length > 2 ? words[2] : ""
            };
        }

        /// <summary>A signal block: "id interval(ms) scale [record type] value value ...".</summary>
        private static LCSignalData Signal(string text)
        {
            string[] words = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            LCSignalDataBase.RecordTypes type = LCSignalDataBase.RecordTypes.Data;
            bool typed = words.Length > 3 && char.IsLetter(words[3][0]) && Enum.TryParse(words[3], true, out type);
            return new LCSignalData
            {
                SignalID = int.Parse(words[0], CultureInfo.InvariantCulture),
                Interval = LCEventData.Number(words[1]),
                Scale = LCEventData.Number(words[2]),
                RecordType = type,
                DataPoints = words.Skip(typed ? 4 : 3).Select(LCEventData.Number).ToList()
            };
        }

        /// <summary>Diagnostic data: records separated by |, their values by ;.</summary>
        private static LCDiagData Diag(LC1100Module module, string text)
        {
            LCDiagData diag = new LCDiagData { ModuleType = module.ModuleType };
            foreach (string record in text.Split('|'))
            {
                LCDiagRecord r = new LCDiagRecord();
                r.Values.AddRange(record.Split(';').Select(v => v.Trim()));
                diag.Data.Add(r);
            }
            return diag;
        }

        private static string Unescape(string text)
        {
            return text.Replace("\\n", "\n");
        }
    }

    /// <summary>The instrument's cosy lists by number (the device file's cosy rules).</summary>
    public class CosyListCollection
    {
        private readonly InstrumentControl instrument;
        private readonly Dictionary<long, CosyList> lists = new Dictionary<long, CosyList>();

        internal CosyListCollection(InstrumentControl instrument)
        {
            this.instrument = instrument;
        }

        /// <summary>The list of that number; an empty list when the file defines none.</summary>
        public CosyList this[long number]
        {
            get
            {
                lock (lists)
                {
                    if (!lists.TryGetValue(number, out CosyList list))
                        lists[number] = list = new CosyList(instrument);
                    return list;
                }
            }
        }
    }
}
