using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;

namespace EvvoTia.BrokeragePlusV2
{
    /// <summary>
    /// TimoVoice - what makes Timo's daily line sound like a radio announcer
    /// instead of a screen reader.
    ///
    /// Timo's sentences carry their numbers as raw text - "+$96.00", "$1245.23 up
    /// 6.64% today". Spoken verbatim they come out as symbols and digits; this
    /// turns them into how a person reads them, wraps them in SSML with a mood
    /// and a personality, and picks a voice to say them.
    /// </summary>
    public static class TimoVoice
    {
        /// <summary>
        /// Runs before Money in Speakable, so a signed amount keeps its sign as a word. If Money
        /// ran first it would consume "$96.00" and leave a bare "+" behind.
        /// </summary>
        private static readonly Regex SignedMoney = new Regex(@"([+-])\$([\d,]+(?:\.\d+)?)", RegexOptions.Compiled);
        /// <summary>
        /// The \b after the optional cents makes "$12.345" fall back to whole dollars ("12
        /// dollars") with ".345" left as text.
        /// </summary>
        private static readonly Regex Money = new Regex(@"\$([\d,]+)(\.\d{2})?\b", RegexOptions.Compiled);
        /// <summary>
        /// Matches any run of two to five capitals as a whole word, which is why the name rewrites
        /// and the Words list have to catch real words first.
        /// </summary>
        private static readonly Regex Ticker = new Regex(@"\b[A-Z]{2,5}\b", RegexOptions.Compiled);
        /// <summary>
        /// Splits after the punctuation and drops only the whitespace, so each sentence keeps its
        /// own ".", "!" or "?" for ToneOf to see.
        /// </summary>
        private static readonly Regex Sentence = new Regex(@"(?<=[.!?])\s+", RegexOptions.Compiled);

        // Caps that are really words, not symbols - leave them alone.
        private static readonly HashSet<string> Words = new HashSet<string>(StringComparer.Ordinal)
        { "OK", "AM", "PM", "SIM", "TI", "US", "AI", "IN", "OUT", "NOT", "LIVE", "VWAP", "ETF", "CEO", "IPO" };

        /// <summary>
        /// Plain text in, plain text out. The SSML builders escape the result afterwards, so this
        /// must not emit markup.
        /// </summary>
        public static string Speakable(string text)
        {
            // Null and empty both come back as "", never null.
            if (string.IsNullOrEmpty(text)) return "";

            // The name rewrites come before the ticker pass. Otherwise "TIGMO" would be read out
            // letter by letter as T I G M O.
            string s = text.Replace("TIGmo", "Teemo").Replace("TIGMO", "Teemo").Replace("TImo", "Teemo")
                           .Replace("P/L", "P and L")
                           .Replace("·", ",")          // mid-dot is a scary glyph to hand to SAPI raw
                           .Replace("→", " to ")
                           .Replace("•", "");

            // "+$96.00" becomes "plus 96 dollars", and "-$1,245.50" becomes "minus 1245.50
            // dollars". Cents survive here, unlike in the unsigned pass below.
            s = SignedMoney.Replace(s, m => (m.Groups[1].Value == "+" ? "plus " : "minus ") + Dollars(m.Groups[2].Value));
            // An amount with real cents loses only the "$": "$1245.23" becomes "1245.23". "$1,245"
            // and "$1,245.00" both become "1245 dollars".
            s = Money.Replace(s, m =>
                m.Groups[2].Success && m.Groups[2].Value != ".00"
                    ? m.Groups[1].Value + m.Groups[2].Value          // cents still say cents
                    : Dollars(m.Groups[1].Value));                   // a tidy $96.00 is just dollars

            // Capitals that aren't known words are tickers - spell them out letter by letter.
            s = Ticker.Replace(s, m => Words.Contains(m.Value) ? m.Value : string.Join(" ", m.Value.ToCharArray()));

            return s;
        }

        /// <summary>
        /// Expects digits with optional commas and decimals, with no "$" and no sign.
        /// </summary>
        private static string Dollars(string amount)
        {
            // Commas come out so the engine reads one number rather than a list: "1,245" becomes
            // "1245".
            string n = amount.Replace(",", "");
            // Only an exact ".00" ending is trimmed. "96.50" is kept and comes out as "96.50
            // dollars".
            if (n.EndsWith(".00")) n = n.Substring(0, n.Length - 3);
            // Singular only for exactly "1". "1.50" still takes "dollars".
            return n + (n == "1" ? " dollar" : " dollars");
        }

        // ------------------------------------------------------------------
        // Character
        // ------------------------------------------------------------------

        /// <summary>
        /// Which way the sentence is leaning, read off its wording: losses and
        /// stop-outs are Down, an exclamation or a winning phrase is Up, the rest
        /// is Plain.
        /// </summary>
        public static Tone ToneOf(string sentence)
        {
            // Null or empty counts as Plain.
            if (string.IsNullOrEmpty(sentence)) return Tone.Plain;
            string low = sentence.ToLowerInvariant();

            // Down is tested before Up, so "Stopped out!" is Down even though it has an
            // exclamation. The trailing space in "down " keeps words like "download" from
            // matching, but "breakdown " still would.
            if (low.Contains("stopped out") || low.Contains("down ") || low.Contains(" lost")
                || low.Contains("toughest") || low.Contains("oh no") || low.Contains("tough stretch")
                || low.Contains("tide is going out") || low.Contains("sellers have the upper hand")
                || low.Contains("soft tape") || low.Contains("not a lot of stocks working")
                || low.Contains("left on the table") || low.Contains("didn't work out")
                || low.Contains("safety net") || low.Contains("slipped") || low.Contains("the one hurting")
                || low.Contains("heading down")) return Tone.Down;

            // The "!" test is on the original text, since lowering doesn't change it. "up " counts
            // only together with "looking good", because "up" alone is too common.
            if (sentence.Contains("!") || low.Contains("we're in") || low.Contains("cashing profit")
                || (low.Contains("up ") && low.Contains("looking good")) || low.Contains("play of the day")
                || low.Contains("good call") || low.Contains("can't lose") || low.Contains("cooking")
                || low.Contains("banking some profit") || low.Contains("paying ourselves")
                || low.Contains("is ours now") || low.Contains("so far, so good")
                || low.Contains("getting better") || low.Contains("picked up")) return Tone.Up;

            // Anything that matches neither list, including an empty sentence, reads as Plain.
            return Tone.Plain;
        }

        // ------------------------------------------------------------------
        // Personalities
        // ------------------------------------------------------------------
        //
        // Each personality bends the SSML - rate, pitch, how loud - and opens
        // with its own reaction: perked up after a win, wary after a stop-out.

        public enum Persona { Announcer, Velvet, Surfer, Professor, BoilerRoom }
        /// <summary>
        /// Picks both the opener list and the prosody offsets in Ssml.
        /// </summary>
        public enum Tone { Plain, Up, Down }

        public sealed class Style
        {
            public Persona Persona;
            public string Name;
            public string Blurb;
            public bool Female;      // needs a female voice underneath
            /// <summary>
            /// Added to the tone's own rate offset and the caller's speed-up. For example,
            /// BoilerRoom's 18 plus Up's 12 plus LiveSpeedUp's 8 gives "+38%".
            /// </summary>
            public int Rate;         // percent against the baseline
            public int Pitch;        // percent against the baseline
            /// <summary>
            /// When set, every sentence is "loud", not only the Up ones.
            /// </summary>
            public bool Loud;
            /// <summary>
            /// An empty array means no opener is added. Opener and Ssml do not handle null here.
            /// </summary>
            public string[] Up;      // how they open when the player's having a winning day
            public string[] Down;    // how they open when it's going the other way
            /// <summary>
            /// LocalFallback uses this name to decide gender, and CloudVoiceFor hands out Velvet's
            /// and the Announcer's.
            /// </summary>
            public string Cloud;     // the Neural voice this style uses with the cloud service
            public string Hello;     // the personality's greeting
        }

        /// <summary>
        /// The Announcer stays first because StyleOf and StyleNamed fall back to Styles[0]. Its
        /// empty Up and Down arrays mean it never adds an opener.
        /// </summary>
        public static readonly Style[] Styles = new Style[]
        {
            new Style { Persona = Persona.Announcer, Name = "Announcer", Blurb = "The play-by-play voice",
                Female = false, Cloud = "en-US-GuyNeural", Up = new string[0], Down = new string[0],
                Hello = "This is TIGmo, calling the game. Let's go!" },
            new Style { Persona = Persona.Velvet, Name = "Velvet", Blurb = "Smooth and easy",
                Female = true, Cloud = "en-US-AvaMultilingualNeural", Rate = -8, Pitch = -4,
                Up = new[] { "Mmm, nice.", "Oh, I like that.", "Smooth." },
                Down = new[] { "Easy now.", "Don't worry, I've got this." },
                Hello = "Hey there. Velvet here. Sit back - I'll take it from here." },
            new Style { Persona = Persona.Surfer, Name = "Surfer Dude", Blurb = "Laid back, riding the waves",
                Female = false, Cloud = "en-US-BrianMultilingualNeural", Rate = -4, Pitch = 2,
                Up = new[] { "Nice, dude.", "Hey man, that one's working.", "Right on." },
                Down = new[] { "Ah, no worries, man.", "Eh, that's alright, dude." },
                Hello = "Hey man. Surfer here - let's ride this one together." },
            new Style { Persona = Persona.Professor, Name = "The Professor", Blurb = "Measured, explains every move",
                Female = false, Cloud = "en-US-AndrewMultilingualNeural", Rate = -10, Pitch = -4,
                Up = new[] { "Excellent.", "Precisely as expected." },
                Down = new[] { "An instructive moment.", "Let us note this." },
                Hello = "Good day. The Professor here. Shall we observe the market together?" },
            new Style { Persona = Persona.BoilerRoom, Name = "Boiler Room", Blurb = "Fast, loud, all gas",
                Female = false, Cloud = "en-US-TonyNeural", Rate = 18, Pitch = 6, Loud = true,
                Up = new[] { "Boom!", "Let's go!", "Money!" },
                Down = new[] { "Shake it off!", "Next!" },
                Hello = "Boiler Room! Phones up, let's make some money!" }
        };

        public static Style StyleOf(Persona persona)
        {
            // An unknown persona falls back to the first style rather than null.
            return Styles.FirstOrDefault(s => s.Persona == persona) ?? Styles[0];
        }

        public static Style StyleNamed(string name)
        {
            // Matches the enum name, not the display Name, so "Surfer" finds the Surfer Dude but
            // "Surfer Dude" falls back to the Announcer.
            return Styles.FirstOrDefault(s => string.Equals(s.Persona.ToString(), name, StringComparison.OrdinalIgnoreCase))
                ?? Styles[0];
        }

        /// <summary>
        /// The opener that fits this sentence - chosen deterministically from its
        /// own text, so the right reaction comes first without a roll on the dice.
        /// </summary>
        public static string Opener(Style style, string text)
        {
            // Null means no opener. Callers test for null rather than an empty string.
            if (style == null || string.IsNullOrEmpty(text)) return null;
            Tone tone = ToneOf(text);
            // Plain sentences never get an opener.
            string[] options = tone == Tone.Up ? style.Up : tone == Tone.Down ? style.Down : null;
            if (options == null || options.Length == 0) return null;
            int hash = 0;
            // The overflow wraps, because C# defaults to unchecked arithmetic. The same text
            // therefore always picks the same opener.
            foreach (char c in text) hash = hash * 31 + c;
            // The remainder lies strictly between -Length and Length, so Math.Abs never sees
            // int.MinValue and the index stays in range.
            return options[Math.Abs(hash % options.Length)];
        }

        public static string Ssml(string text)
        {
            return Ssml(text, null);
        }

        // Extra speaking rate, in percent, for single live lines.
        public const int LiveSpeedUp = 8;
        // Extra speaking rate, in percent, for the two-voice dialog.
        public const int ShowSpeedUp = 15;

        /// <summary>
        /// The same Speakable text, wrapped as SSML so each sentence gets a
        /// speaking rate that reads its mood out loud: an up beat runs a touch
        /// quicker and higher, a down beat runs slower and lower, the rest stays
        /// conversational.
        /// </summary>
        public static string Ssml(string text, Style style)
        {
            // Single live lines use the wider pauses and the LiveSpeedUp boost.
            return Ssml(text, style, LiveSpeedUp, false);
        }

        /// <summary>
        /// speedUp adds to every sentence's rate. When tight is true, the breaks shrink for
        /// back-to-back dialog.
        /// </summary>
        public static string Ssml(string text, Style style, int speedUp, bool tight)
        {
            string opener = Opener(style, text);
            // The opener is added before the sentence split, so it becomes its own sentence and
            // takes its own tone. "Boom!" reads as Up.
            if (opener != null) text = opener + " " + text;   // character first, then the facts

            var sb = new System.Text.StringBuilder("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"en-US\">");
            // A null text yields an empty <speak> with no sentences.
            foreach (string sentence in Sentence.Split(text ?? "").Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                Tone tone = ToneOf(sentence);
                // Example: a Down sentence for Velvet at ShowSpeedUp is -8 - 8 + 15 = "+-1"? No:
                // the sum is -1, so Percent gives "-1%".
                string rate = Percent((tone == Tone.Up ? 12 : tone == Tone.Down ? -8 : 4)
                                      + (style != null ? style.Rate : 0) + speedUp);
                string pitch = Percent((tone == Tone.Up ? 10 : tone == Tone.Down ? -6 : 2)
                                       + (style != null ? style.Pitch : 0));
                // Only the volume is forced by Loud. Rate and pitch still follow the tone.
                string volume = tone == Tone.Up || (style != null && style.Loud) ? "loud" : "medium";
                sb.Append("<prosody rate=\"" + rate + "\" pitch=\"" + pitch + "\" volume=\"" + volume + "\">");
                // A spaced dash inside a sentence gets a short breath, inside the
                // prosody so the mood still carries over.
                string[] parts = Speakable(sentence).Split(new[] { " - " }, StringSplitOptions.None);
                for (int p = 0; p < parts.Length; p++)
                {
                    // A break goes between dash-parts only, never before the first one.
                    if (p > 0) sb.Append(tight ? "<break time=\"100ms\"/>" : "<break time=\"180ms\"/>");
                    sb.Append(System.Security.SecurityElement.Escape(parts[p].Trim()));
                }
                sb.Append("</prosody>");
                // A pause follows every sentence, including the last. Up beats get the shorter
                // pause to keep momentum.
                sb.Append("<break time=\"" + (tight ? (tone == Tone.Up ? "140ms" : "180ms") : (tone == Tone.Up ? "260ms" : "340ms")) + "\"/>");
            }
            return sb.Append("</speak>").ToString();
        }

        /// <summary>
        /// The explicit "+" is required by SSML relative values. Zero becomes "+0%".
        /// </summary>
        private static string Percent(int p) { return (p >= 0 ? "+" : "") + p + "%"; }

        // ------------------------------------------------------------------
        // Voices - neural ones, where Windows has them
        // ------------------------------------------------------------------

        // From the installed voice names, put the nicest one we can name at the front.
        public static string PickVoice(IEnumerable<string> installed)
        {
            // Null or blank names are dropped, so the matching below never sees null.
            var names = (installed ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrEmpty(n)).ToList();

            // Natural and online voices first, then the better-known names.
            string[] preferred = { "Natural", "Online", "Aria", "Jenny", "Guy", "Zira" };
            // Preference order wins over list order. Any "Natural" voice beats an earlier "Zira".
            foreach (string want in preferred)
            {
                string hit = names.FirstOrDefault(n => n.IndexOf(want, StringComparison.OrdinalIgnoreCase) >= 0);
                if (hit != null) return hit;
            }
            return null;   // nothing to select - leave the default voice alone
        }

        /// <summary>Speak host lines in the host's voice and style, the rest in the analyst's, with a mark before each line.</summary>
        public static string SsmlDialog(IEnumerable<KeyValuePair<bool, string>> lines, string hostVoice, Style hostStyle,
                                         string analystVoice, Style analystStyle)
        {
            // One outer <speak> wraps all the lines. Each line's own <speak> wrapper is stripped
            // below.
            var sb = new System.Text.StringBuilder("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"en-US\">");
            // Starts at -1 because it is incremented first. Skipped blank lines still use up an
            // index, so "L<n>" always matches the position in the input.
            int i = -1;
            foreach (var line in lines ?? Enumerable.Empty<KeyValuePair<bool, string>>())
            {
                i++;
                if (string.IsNullOrWhiteSpace(line.Value)) continue;
                bool isHost = line.Key;
                string voice = isHost ? hostVoice : analystVoice;
                string ssml = Ssml(line.Value, isHost ? hostStyle : analystStyle, ShowSpeedUp, true);
                // Cuts after the first '>', which is the end of Ssml's opening <speak> tag, and
                // before the closing tag.
                int open = ssml.IndexOf('>') + 1;
                int close = ssml.LastIndexOf("</speak>", StringComparison.Ordinal);
                string inner = "<mark name=\"L" + i + "\"/>" + (close > open ? ssml.Substring(open, close - open) : "");
                // A missing voice means "use the default" - don't emit an empty <voice name=""/>.
                if (!string.IsNullOrEmpty(voice)) sb.Append("<voice name=\"" + System.Security.SecurityElement.Escape(voice) + "\">" + inner + "</voice>");
                else sb.Append(inner);
                // Follows every spoken line, outside its <voice>, so CloudPieces keeps it with the
                // line before.
                sb.Append("<break time=\"220ms\"/>");
            }
            return sb.Append("</speak>").ToString();
        }

        // One SSML document per run of same-voice text, as the cloud service
        // takes one voice per document, plus the mark that started the run.
        public sealed class CloudPiece
        {
            /// <summary>
            /// A run that holds only a mark and no words still becomes a piece, so the caller can
            /// fire the line event.
            /// </summary>
            public string Ssml;   // null on a piece that only carries a mark
            public string Mark;   // line mark name, as in <mark name="L3"/>
        }

        public static List<CloudPiece> CloudPieces(string ssml, string defaultVoice)
        {
            var pieces = new List<CloudPiece>();
            System.Xml.Linq.XElement root;
            // Unparseable SSML gives an empty list, not an exception.
            try { root = System.Xml.Linq.XElement.Parse(ssml ?? ""); }
            catch (Exception) { return pieces; }

            // Kept parallel with marks: entry i of each belongs to the same piece.
            var open = new List<KeyValuePair<string, System.Text.StringBuilder>>();  // (voice, bare inner), in order
            var marks = new List<string>();
            Action<string, string> start = (mark, voice) =>
            {
                open.Add(new KeyValuePair<string, System.Text.StringBuilder>(voice, new System.Text.StringBuilder()));
                marks.Add(mark);
            };
            Action<System.Xml.Linq.XNode, string> walk = (node, voice) =>
            {
                var el = node as System.Xml.Linq.XElement;
                // Every mark opens a new piece, even under the same voice, so each piece carries
                // at most one mark.
                if (el != null && "mark".Equals(el.Name.LocalName))
                    start((string)el.Attribute("name"), voice);
                else
                {
                    // A node whose voice differs from the open piece's voice starts a new piece,
                    // because one cloud document holds one voice.
                    if (open.Count == 0 || open[open.Count - 1].Key != voice)
                    {
                        var breakEl = node as System.Xml.Linq.XElement;
                        // Appends the break to the previous piece rather than opening a new piece
                        // for a silent break.
                        if (breakEl != null && "break".Equals(breakEl.Name.LocalName) && open.Count > 0)
                        {
                            open[open.Count - 1].Value.Append(Plain(node));   // a pause stays with the piece before it
                            return;
                        }
                        // A piece opened by a voice change has no mark.
                        start(null, voice);
                    }
                    open[open.Count - 1].Value.Append(Plain(node));
                }
            };
            foreach (var node in root.Nodes())
            {
                var voiceEl = node as System.Xml.Linq.XElement;
                if (voiceEl != null && "voice".Equals(voiceEl.Name.LocalName))
                {
                    // Every voice name is mapped to a cloud voice, with defaultVoice when it is
                    // missing or unknown.
                    string voice = CloudVoiceFor((string)voiceEl.Attribute("name"), defaultVoice);
                    foreach (var inner in voiceEl.Nodes()) walk(inner, voice);
                }
                else walk(node, defaultVoice);
            }

            for (int i = 0; i < open.Count; i++)
            {
                string inner = open[i].Value.ToString();
                // Pieces with no words and no mark are dead weight.
                bool speaks = Regex.Replace(inner, "<[^>]*>", "").Trim().Length > 0;
                if (speaks || marks[i] != null)
                    pieces.Add(new CloudPiece
                    {
                        Ssml = speaks ? "<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"en-US\">"
                                      + "<voice name=\"" + System.Security.SecurityElement.Escape(open[i].Key) + "\">" + inner + "</voice></speak>" : null,
                        Mark = marks[i]
                    });
            }
            return pieces;
        }

        // The node's XML, without the SSML namespace declaration the parse puts on each element.
        private static string Plain(System.Xml.Linq.XNode node)
        {
            // The removed string must match exactly what XElement writes on each child.
            return node.ToString(System.Xml.Linq.SaveOptions.DisableFormatting).Replace(" xmlns=\"http://www.w3.org/2001/10/synthesis\"", "");
        }

        /// <summary>
        /// How a voice choice reads to the Speech service: keep a voice already
        /// named Neural; map a known female name to Velvet's cloud voice and a
        /// known male name to the Announcer's; everything else gets the caller's
        /// fallback.
        /// </summary>
        public static string CloudVoiceFor(string name, string fallback)
        {
            // Null or empty gives the fallback, which may itself be null.
            if (string.IsNullOrEmpty(name)) return fallback;
            // Already a cloud name, so it passes through unchanged.
            if (name.EndsWith("Neural", StringComparison.OrdinalIgnoreCase)) return name;
            // The female names are checked first, by substring, so a name containing one of each
            // counts as female.
            if (FemaleNames.Any(n => name.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0)) return StyleOf(Persona.Velvet).Cloud;
            if (MaleNames.Any(n => name.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0)) return StyleOf(Persona.Announcer).Cloud;
            return fallback;
        }

        /// <summary>
        /// Turn SSML written for the cloud service into what the local voices can
        /// play: each Neural voice name becomes a gender request (female for the
        /// female styles' voices and known female names, male otherwise); all
        /// other markup is left as it is.
        /// </summary>
        public static string LocalFallback(string ssml)
        {
            // Null or empty comes back as it is.
            if (string.IsNullOrEmpty(ssml)) return ssml;
            // Only rewrites the exact form CloudPieces and SsmlDialog write, `<voice
            // name="...Neural">`. Any other attribute order is left untouched.
            return Regex.Replace(ssml, "<voice name=\"([^\"]*Neural)\">", m =>
            {
                // Covers style voices whose names contain no listed female name, such as Velvet's.
                bool female = Styles.Any(s => s.Female && string.Equals(s.Cloud, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                              || FemaleNames.Any(n => m.Groups[1].Value.IndexOf(n, StringComparison.OrdinalIgnoreCase) >= 0);
                return "<voice gender=\"" + (female ? "female" : "male") + "\">";
            });
        }

        /// <summary>The analyst opposite a host: the Professor beside a female host, Velvet otherwise.</summary>
        public static Style AnalystFor(Style host)
        {
            // A null host gets Velvet.
            return host != null && host.Female ? StyleOf(Persona.Professor) : StyleOf(Persona.Velvet);
        }

        /// <summary>Pick an installed voice of the gender the style expects, natural and online ones first.</summary>
        public static string PickVoice(IEnumerable<string> installed, Style style)
        {
            // Without a style, this is the plain preference order.
            if (style == null) return PickVoice(installed);
            var names = (installed ?? Enumerable.Empty<string>()).Where(n => !string.IsNullOrEmpty(n)).ToList();
            var kind = style.Female ? FemaleNames : MaleNames;
            bool IsKind(string n) { return kind.Any(k => n.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0); }
            // Within the right gender, Natural comes first, then Online, then any match. If
            // nothing matches, it falls back to the ungendered pick, which can be the other gender
            // or null.
            return names.FirstOrDefault(n => IsKind(n) && n.IndexOf("Natural", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? names.FirstOrDefault(n => IsKind(n) && n.IndexOf("Online", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? names.FirstOrDefault(IsKind)
                ?? PickVoice(names);
        }

        private static readonly string[] FemaleNames = { "Aria", "Jenny", "Michelle", "Sonia", "Ana", "Emma", "Libby", "Zira", "Hazel", "Susan" };
        private static readonly string[] MaleNames = { "Guy", "Davis", "Tony", "Ryan", "Andrew", "Brian", "Christopher", "Eric", "Mark", "David", "George" };
        private const string SsmlNs = "http://www.w3.org/2001/10/synthesis";
    }
}
