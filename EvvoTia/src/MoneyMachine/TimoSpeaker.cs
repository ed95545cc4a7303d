using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvvoTia.BrokeragePlusV2;

namespace EvvoTia.MoneyMachine
{
    // ============================================================
    // The only thing here that reads text aloud — with a CLOUD voice
    // whenever one is configured, and with System.Speech's installed
    // voices otherwise.
    //
    // The cloud is taken from the environment first (TIMO_SPEECH_URL,
    // TIMO_SPEECH_KEY, TIMO_SPEECH_REGION) and then from the settings.
    // A piece the cloud cannot deliver is spoken by the local voice, and
    // the cloud rests for two minutes before it is asked again.
    // ============================================================
    internal sealed class TimoSpeaker : IDisposable
    {
        /// <summary>
        /// The local synthesizer is always built. In cloud mode it is still what speaks a piece the
        /// cloud could not deliver.
        /// </summary>
        readonly SpeechSynthesizer _local;
        readonly Cloud _cloud;
        string _cloudVoice;
        /// <summary>
        /// This is only ever increased, by CancelAll. A job or a playback whose generation no
        /// longer matches stops at its next check.
        /// </summary>
        int _generation;
        volatile bool _disposed;
        // Set while the cloud path is speaking, so the local voice's own
        // bookmarks are not reported.
        volatile bool _cloudSpeaking;
        volatile System.Media.SoundPlayer _player;
        // The local prompt spoken in place of a cloud piece.
        Prompt _fallbackPrompt;
        public event Action<string> Bookmark;   // the caller filters generation
        public event Action<object, bool> Done; // token, and whether it was cancelled

        // Cloud jobs are spoken one at a time on one thread, and a job from
        // a generation the user has moved past is never spoken at all.
        private readonly BlockingCollection<Job> _jobs = new BlockingCollection<Job>();
        private readonly ManualResetEventSlim _fallbackDone = new ManualResetEventSlim(false);

        private TimoSpeaker(SpeechSynthesizer local, Cloud cloud)
        {
            _local = local;
            _cloud = cloud;
            // the local voice's marks count only while IT speaks
            _local.BookmarkReached += (s, e) => { if (!_cloudSpeaking) Bookmark?.Invoke(e?.Bookmark); };
            _local.SpeakCompleted += OnLocalDone;
            // The worker thread exists only when a cloud is configured. Without one, nothing ever
            // reads the queue.
            if (_cloud != null)
                new Thread(Work) { IsBackground = true, Name = "TIGmo voice" }.Start();
        }

        // Built on a worker thread and waited for.
        public static TimoSpeaker Make()
            => Task.Run(() =>
            {
                var local = new SpeechSynthesizer();
                local.SetOutputToDefaultAudioDevice();
                return new TimoSpeaker(local, Cloud.FromSettings());
            }).Result;

        public bool Hd => _cloud != null;

        // The voice that is actually speaking.
        public string VoiceName => Hd ? _cloudVoice : _local.Voice?.Name;

        // The voice a style asks for: the style's cloud voice in cloud mode,
        // otherwise the installed voice picked for it.
        public string VoiceFor(TimoVoice.Style style)
        {
            if (Hd)
            {
                return style?.Cloud ?? TimoVoice.Styles[0].Cloud;
            }
            var catalogue = _local.GetInstalledVoices()
                .Where(v => v.Enabled).Select(v => v.VoiceInfo.Name);
            return TimoVoice.PickVoice(catalogue, style);
        }
        // What was chosen is remembered, so the next request and the
        // local fallback both use it.
        public string Use(TimoVoice.Style style)
        {
            string chosen = VoiceFor(style);
            if (Hd) _cloudVoice = chosen;
            // The local voice is picked separately even in cloud mode, so that the fallback speaks
            // in a voice matching the style.
            string found = TimoVoice.PickVoice(_local.GetInstalledVoices()
                .Where(v => v.Enabled).Select(v => v.VoiceInfo.Name), style);
            try { if (found != null) _local.SelectVoice(found); }
            catch (Exception ex) { ex.ToString(); }
            return chosen;
        }

        // Returns the token that Done reports for this request.
        public object SpeakSsml(string ssml)
        {
            // In local mode the token is the Prompt itself. OnLocalDone reports that Prompt to
            // Done.
            if (!Hd) return _local.SpeakSsmlAsync(ssml);
            var token = new object();
            // The job carries the generation at the moment it is queued. A CancelAll made before
            // it is reached marks it as cancelled without speaking it.
            _jobs.Add(new Job { Token = token, Ssml = ssml, Generation = _generation });
            return token;
        }

        public void Speak(string text)
        {
            if (!Hd)
            {
                _local.SpeakAsync(text);
                return;
            }
            SpeakSsml("<speak version=\"1.0\" xmlns=\"http://www.w3.org/2001/10/synthesis\" xml:lang=\"en-US\">"
                + System.Security.SecurityElement.Escape(text ?? "") + "</speak>");
        }

        // A new generation: everything queued or speaking is dropped.
        public void CancelAll()
        {
            Interlocked.Increment(ref _generation);
            try { _player?.Stop(); }
            catch (Exception ex) { ex.ToString(); }
            try { _local.SpeakAsyncCancelAll(); }
            catch (Exception ex) { ex.ToString(); }
        }

        public void Dispose()
        {
            _disposed = true;
            // CancelAll runs before CompleteAdding, so the worker drops the job in hand and sees
            // the disposed flag on the next one.
            CancelAll();
            try { _jobs.CompleteAdding(); }
            catch (Exception ex) { ex.ToString(); }
            try { _local.Dispose(); }
            catch (Exception ex) { ex.ToString(); }
        }

        private void Work()
        {
            try
            {
                foreach (var job in _jobs.GetConsumingEnumerable())
                {
                    if (_disposed) return;
                    // A stale job is still reported through Done with cancelled set to true, so
                    // every token gets exactly one Done.
                    bool cancelled = job.Generation != _generation;
                    if (!cancelled)
                    {
                        try
                        {
                            cancelled = !SayInHd(job);
                        }
                        catch (Exception ex)
                        {
                            ex.ToString();
                            // An exception inside SayInHd counts as cancelled only if the
                            // generation moved. Otherwise the job is reported as finished.
                            cancelled = job.Generation != _generation;
                        }
                    }
                    Done?.Invoke(job.Token, cancelled);
                }
            }
            catch (Exception ex) { ex.ToString(); }
        }

        // Every piece is requested at once and played in order; a piece the
        // cloud did not deliver in time is spoken by the local voice.
        private bool SayInHd(Job job)
        {
            var pieces = TimoVoice.CloudPieces(job.Ssml, _cloudVoice ?? TimoVoice.Styles[0].Cloud);
            if (pieces.Count == 0) return true;
            var fetches = pieces
                .Select(p => p.Ssml == null ? Task.FromResult<byte[]>(null) : _cloud.Fetch(p.Ssml))
                .ToList();
            for (int i = 0; i < pieces.Count; i++)
            {
                if (job.Generation != _generation || _disposed) return false;
                byte[] wav = null;
                try
                {
                    // Each piece waits at most WaitSeconds after the previous one finished. A late
                    // result is thrown away, and that piece is spoken locally.
                    if (fetches[i].Wait(TimeSpan.FromSeconds(Cloud.WaitSeconds)))
                        wav = fetches[i].Result;
                }
                catch (Exception ex) { ex.ToString(); }
                // The mark fires just before its piece plays, keeping the caller's highlight in
                // step with the sound.
                if (pieces[i].Mark != null) Bookmark?.Invoke(pieces[i].Mark);
                if (pieces[i].Ssml != null)
                {
                    if (wav == null)
                    {
                        // One missing piece makes the cloud rest. Later fetches that have not
                        // started return null at once, so the rest of the job falls back to the
                        // local voice.
                        _cloud.Rest();
                        if (!SayLocally(TimoVoice.LocalFallback(pieces[i].Ssml), job.Generation)) return false;
                    }
                    else if (!Play(wav, job.Generation)) return false;
                }
            }
            return true;
        }

        private bool Play(byte[] wav, int generation)
        {
            using (var ms = new MemoryStream(wav))
            using (var player = new System.Media.SoundPlayer(ms))
            {
                _player = player;
                _cloudSpeaking = true;
                try
                {
                    // A cancel between setting _player and this check skips playback entirely. A
                    // cancel during playback stops it through _player.Stop.
                    if (generation == _generation) player.PlaySync();
                }
                catch (Exception ex) { ex.ToString(); }
                finally
                {
                    _player = null;
                    _cloudSpeaking = false;
                }
            }
            return generation == _generation && !_disposed;
        }

        private bool SayLocally(string ssml, int generation)
        {
            // The reset comes before speaking, so a completion left over from an earlier fallback
            // cannot end this wait.
            _fallbackDone.Reset();
            _cloudSpeaking = true;
            try
            {
                _fallbackPrompt = _local.SpeakSsmlAsync(ssml);
            }
            catch (Exception ex)
            {
                ex.ToString();
                _cloudSpeaking = false;
                return generation == _generation;
            }
            // The 200 ms polling lets a cancel or Dispose end the wait even though the prompt's
            // completion has not arrived yet.
            while (!_fallbackDone.Wait(200))
            {
                if (generation != _generation || _disposed) break;
            }
            _cloudSpeaking = false;
            return generation == _generation && !_disposed;
        }

        private void OnLocalDone(object sender, SpeakCompletedEventArgs e)
        {
            // The fallback prompt's completion only wakes the worker. It is never reported through
            // Done, because the cloud job reports its own token.
            if (e != null && _fallbackPrompt != null && e.Prompt == _fallbackPrompt)
            {
                _fallbackDone.Set();
                return;
            }
            if (!Hd) Done?.Invoke(e?.Prompt, (e?.Cancelled).GetValueOrDefault());
        }

        private sealed class Job
        {
            public object Token;
            public string Ssml;
            public int Generation;
        }

        private sealed class Cloud
        {
            public const double WaitSeconds = 4;
            readonly string _url;
            readonly string _key;
            // WAVs already fetched, by their SSML.
            const int CacheSize = 200;
            DateTime _restUntil = DateTime.MinValue;
            readonly ConcurrentDictionary<string, byte[]> _cache = new ConcurrentDictionary<string, byte[]>();

            private Cloud(string url, string key)
            {
                _url = url;
                _key = key;
            }

            // A URL is used as given, with no key; otherwise a key and a
            // region reach the region's public speech endpoint.
            public static Cloud FromSettings()
            {
                string url = Env("TIMO_SPEECH_URL");
                string key = Env("TIMO_SPEECH_KEY");
                string region = Env("TIMO_SPEECH_REGION");
                try
                {
                    var opts = BrokeragePlusV2Settings.Instance;
                    if (string.IsNullOrEmpty(url)) url = opts.TimoCloudVoiceUrl;
                    if (string.IsNullOrEmpty(key)) key = opts.TimoCloudVoiceKey;
                    if (string.IsNullOrEmpty(region)) region = opts.TimoCloudVoiceRegion;
                }
                catch (Exception ex) { ex.ToString(); }
                // A URL takes priority over a key and region, and it is sent without a
                // subscription key.
                if (!string.IsNullOrWhiteSpace(url))
                    return new Cloud(url.Trim(), null);
                if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(region))
                    return new Cloud("https://" + region.Trim() + ".tts.speech.microsoft.com/cognitiveservices/v1", key.Trim());
                return null;
            }

            static string Env(string name)
            {
                try { return Environment.GetEnvironmentVariable(name); }
                catch (Exception) { return null; }
            }

            // After a failure the cloud is not asked again for two minutes.
            public void Rest()
            {
                _restUntil = DateTime.Now.AddMinutes(2);
            }

            // The WAV for one piece of SSML, or null when there is none.
            public Task<byte[]> Fetch(string ssml)
            {
                if (_cache.TryGetValue(ssml, out var cached)) return Task.FromResult(cached);
                // While resting, uncached SSML gets null without a request. Cached pieces still
                // play.
                if (DateTime.Now < _restUntil) return Task.FromResult<byte[]>(null);
                return Task.Run(() =>
                {
                    try
                    {
                        var req = WebRequest.CreateHttp(_url);
                        req.Method = "POST";
                        req.ContentType = "application/ssml+xml";
                        req.UserAgent = "TIPro-TImo";
                        // The request timeout matches the player's wait, so a fetch that stalls
                        // ends at about the time its piece gives up on it.
                        req.Timeout = (int)(WaitSeconds * 1000);
                        req.Headers["X-Microsoft-OutputFormat"] = "riff-24khz-16bit-mono-pcm";
                        if (_key != null) req.Headers["Ocp-Apim-Subscription-Key"] = _key;
                        byte[] body = Encoding.UTF8.GetBytes(ssml);
                        using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
                        using (var resp = (HttpWebResponse)req.GetResponse())
                        using (var s = resp.GetResponseStream())
                        using (var ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            var bytes = ms.ToArray();
                            // 44 bytes is the size of a plain RIFF WAV header. Anything this short
                            // is treated as a failure and is not cached.
                            if (bytes.Length < 44) return null; // a header and nothing after it
                            if (_cache.Count >= CacheSize) _cache.Clear();
                            _cache[ssml] = bytes;
                            return bytes;
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                        return null;
                    }
                });
            }
        }
    }
}
