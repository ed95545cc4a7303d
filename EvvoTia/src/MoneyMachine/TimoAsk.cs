using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyleNia.TIProGUI;
using CyleNia.TIProGUI.AssistantV2;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    /// <summary>
    /// Ask TIMo. The facts come from all of today: every trade, fill for
    /// fill, with the very quote behind each fill from the session and from
    /// memory after a restart. The AI phrases those facts. Each answer is
    /// remembered.
    /// </summary>
    internal static class TimoAsk
    {
        /// <summary>
        /// This limit cancels the stream. If the answer is still streaming after 45 seconds, the
        /// call stops, but the partial text is still passed to onDone along with an error.
        /// </summary>
        public const int AiTimeoutSeconds = 45;

        /// <summary>The facts behind an answer: every trade from session and
        /// memory, every quote behind a fill. The context is what the AI is
        /// given to phrase; the explanation is what an answer must follow.
        /// When the session is empty, the trades and tape held in memory are
        /// used instead.</summary>
        public static TimoExplain.Explanation Facts(EvvoTia.MoneyMachineSessionClass session, out string context, IEnumerable<string> plays, List<CalrarelTrade> parkedTrades = null, List<CalrarelTape.Sample> parkedTape = null)
        {
            // A null session gives empty lists, so the memory fallback below is used.
            List<CalrarelTape.Sample> tape = session?.TimoTapeSamples() ?? new List<CalrarelTape.Sample>();
            List<CalrarelTrade> trades = session?.TimoTrades() ?? new List<CalrarelTrade>();

            // Fresh after a restart: the session is empty, the memory is not.
            // Read the memory for the log and the tape instead of showing
            // "no trades" and answers with zero prices in them.
            if (trades.Count == 0 && parkedTrades != null)
            {
                trades = parkedTrades;
            }

            // Fewer than two samples counts as no usable tape. Tape and trades are replaced
            // independently, so trades from the session can be paired with tape from memory.
            if (tape.Count < 2 && parkedTape != null)
            {
                tape = parkedTape;
            }

            // The explanation is tied to the local clock at the moment of asking.
            TimoExplain.Explanation explanation = TimoExplain.WhatHappened(tape, trades, DateTime.Now);
            context = TimoExplain.Context(explanation, tape, trades, plays);
            return explanation;
        }

        /// <summary>Stream the answer as the Assistant tab does, through
        /// HttpAssistantServer.StreamAsync.</summary>
        public static void AskAi(string question, string context, Action<string> onText, Action<string, string> onDone)
        {
            Task.Run(async delegate
            {
                StringBuilder answer = new StringBuilder();
                string error = null;
                try
                {
                    using (CancellationTokenSource cancel = new CancellationTokenSource(TimeSpan.FromSeconds(AiTimeoutSeconds)))
                    {
                        string prompt = TimoExplain.Prompt(question, context);

                        // A trading day's facts can run long.
                        if (prompt.Length > 10000)
                        {
                            // Anything past the first 10000 characters of the finished prompt is
                            // dropped, whether it is facts or the question.
                            prompt = prompt.Substring(0, 10000);
                        }

                        // A new server and request are built for every question.
                        HttpAssistantServer server = new HttpAssistantServer(null, null);
                        AssistantRequest request = new AssistantRequest
                        {
                            Message = prompt,
                            AIService = 3
                        };

                        await server.StreamAsync(request, delegate(AssistantEvent ev)
                        {
                            if (AssistantEventKind.Text == ev.Kind)
                            {
                                answer.Append(ev.Text);
                                // onText gets the whole answer so far, not just the new piece. It
                                // runs on the background task, so a UI caller must pass it to its
                                // dispatcher.
                                if (onText != null) { onText(answer.ToString()); }
                            }
                            else if (AssistantEventKind.Error == ev.Kind)
                            {
                                // Only the last error event is kept, and text received before it
                                // is still delivered.
                                error = ev.Text;
                            }
                        }, cancel.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // The same plain sentence the Assistant tab shows.
                    error = AssistantErrors.Explain(ex);
                }
                string text = answer.ToString().Trim();
                // An empty or blank answer reaches onDone as null. An error can arrive together
                // with partial text.
                if (onDone != null) { onDone(0 < text.Length ? text : null, error); }
            });
        }

        /// <summary>Keep what TIMo was asked, what the facts said and what
        /// it answered.</summary>
        public static void Remember(string account, string question, TimoExplain.Explanation facts, string context, string answer, string source)
        {
            try
            {
                // Without a data directory, the log goes to the user's local application data
                // folder.
                string directory = System.IO.Path.Combine(string.IsNullOrEmpty(GuiEnvironment.DataDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) : GuiEnvironment.DataDirectory, "TImo");
                System.IO.Directory.CreateDirectory(directory);
                Newtonsoft.Json.Linq.JObject record = new Newtonsoft.Json.Linq.JObject
                {
                    ["at"] = DateTime.Now.ToString("o"),
                    ["account"] = account ?? "",
                    ["question"] = question ?? "",
                    ["headline"] = (null == facts ? "" : facts.Headline) ?? "",
                    ["lessons"] = new Newtonsoft.Json.Linq.JArray(((null == facts ? null : facts.Lessons) ?? new List<string>()).Cast<object>().ToArray()),
                    ["answer"] = answer ?? "",
                    ["source"] = source ?? "",
                    ["context"] = context ?? ""
                };
                // There is one file per local calendar day with one JSON object per line, so each
                // append leaves earlier records untouched.
                string path = System.IO.Path.Combine(directory, "asks-" + DateTime.Now.ToString("yyyy-MM-dd") + ".jsonl");
                System.IO.File.AppendAllText(path, record.ToString(Newtonsoft.Json.Formatting.None) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                ex. ToString();
            }
        }
    }
}
