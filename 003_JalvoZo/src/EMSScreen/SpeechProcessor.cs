/*
 * Builds a speech grammar from the configured commands, frames, play items and trigger playlists,
 * listens continuously, and runs each recognized command against frames, play items and the
 * service. Load must run first: it stores the speech data and service, creates the recognizer,
 * hooks the events, builds the grammar and starts recognition. ReloadGrammar swaps the active
 * grammar by queuing unload and load requests, which Sr_RecognizerUpdateReached carries out when
 * the recognizer reaches an update point. An optional listening grammar gives a sleep mode: only
 * one of it and the active grammar is enabled at a time, and the START and STOP cases swap them.
 * Every handled command plays its tones and a weighted random spoken response, and the last
 * response with text is kept for REPEAT.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Speech.Recognition;
using System.Speech.Synthesis;
using EmsMarqueeLib;
using EmsScreenLib;
using JalvoZo.Models;
using JalvoZo.Providers;
using Newtonsoft.Json;

namespace EMSScreen
{
    class SpeechProcessor
    {
        #region FIELDS
        // The System.Speech objects are kept as object, so the class loads without System.Speech;
        // only the members that use them need it.
        private object _sr, _ss, _ListeningGrammar, _ActiveGrammar;
        /// <summary>
        /// Typed views over the object fields; casting a null field gives null, so the null checks
        /// below work before anything has been created.
        /// </summary>
        private SpeechRecognitionEngine sr { get { return (SpeechRecognitionEngine)_sr; } set { _sr = value; } }
        private SpeechSynthesizer ss { get { return (SpeechSynthesizer)_ss; } set { _ss = value; } }
        private Grammar ListeningGrammar { get { return (Grammar)_ListeningGrammar; } set { _ListeningGrammar = value; } }
        private Grammar ActiveGrammar { get { return (Grammar)_ActiveGrammar; } set { _ActiveGrammar = value; } }

        /// <summary>
        /// Culture passed to the recognizer; if no recognizer exists for it, the constructor throws
        /// and Load's catch logs the error.
        /// </summary>
        private CultureInfo ci = new CultureInfo("en-us");
        /// <summary>
        /// Used only to pick a weighted response in PlaySpeechResponse.
        /// </summary>
        private Random r = new Random();

        /// <summary>
        /// Holds the commands and feature flags, plus the Frames and PlayItems maps that
        /// BuildGrammar fills and the recognition handler reads.
        /// </summary>
        private SpeechData Speech;
        /// <summary>
        /// Last response whose text was not null; REPEAT speaks it, and PlaySpeechResponse returns
        /// it for commands that have no responses.
        /// </summary>
        private SpeechResponse PreviousResponse;

        private EMSService Service;
        #endregion


        /// <summary>
        /// Must run before ReloadGrammar, which returns early while the recognizer is null. When
        /// the first grammar is null, recognition is not started here; a later ReloadGrammar starts
        /// it instead.
        /// </summary>
        public void Load(SpeechData speechData, ScreenDescriptor MyScrDesc, EMSService service)
        {
            this.Speech = speechData;
            this.Service = service;

            try
            {
                if (sr == null)
                    sr = new SpeechRecognitionEngine(this.ci);


                sr.SpeechRecognized += new EventHandler<SpeechRecognizedEventArgs>(this.Sr_SpeechRecognized);
                sr.SpeechRecognitionRejected += Sr_SpeechRecognitionRejected;
                sr.RecognizerUpdateReached += this.Sr_RecognizerUpdateReached;

                // No play items or frames are passed here, so only commands, trigger playlists and
                // the stop-listening phrases can go into this first grammar.
                ActiveGrammar = BuildGrammar(MyScrDesc);

                if (ActiveGrammar != null)
                {
                    StartSpeechRecognition();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("StartSpeech", ex);
            }
        }

        /// <summary>
        /// Loads the grammars, selects a voice and starts continuous recognition on the default
        /// microphone; errors are only logged.
        /// </summary>
        private void StartSpeechRecognition()
        {
            if (sr == null)
                return;

            try
            {
                if (Speech.EnableWhenListening)
                {
                    var cmd = Speech.StartListeningCommand;

                    // The listening grammar uses the same "Command" key as the active grammar, so
                    // the recognition handler treats its phrases like any other command.
                    ListeningGrammar = new Grammar(new GrammarBuilder(
                        new SemanticResultKey("Command",
                            new SemanticResultValue(new Choices(cmd.Requests.ToArray()), cmd.Command))));
                    ListeningGrammar.Enabled = cmd.Enabled;

                    sr.LoadGrammar(ListeningGrammar);
                }

                // The active grammar is enabled only when no listening grammar exists or it is
                // disabled; for example, an enabled start-listening command leaves the active
                // grammar off until START runs.
                ActiveGrammar.Enabled = !(ListeningGrammar?.Enabled == true);
                sr.LoadGrammarAsync(ActiveGrammar);

                if (ss == null)
                    ss = new SpeechSynthesizer();

                ss.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Child);
                ss.SetOutputToDefaultAudioDevice();
                sr.SetInputToDefaultAudioDevice();
                // Multiple mode keeps the recognizer running after each result instead of stopping
                // after the first.
                sr.RecognizeAsync(RecognizeMode.Multiple);
            }
            catch (Exception e)
            {
                Logger.WriteLog("SPEECH", e);
            }
        }

        /// <summary>
        /// Only rejections that heard some text are logged and answered; the answer is the SORRY
        /// command's response, if one is configured.
        /// </summary>
        private void Sr_SpeechRecognitionRejected(object sender, SpeechRecognitionRejectedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Result.Text))
            {
                Logger.WriteLog("SPEECH!", "{0} {1}", e.Result.Text, e.Result.Confidence);
                foreach (var alt in e.Result.Alternates)
                {
                    Logger.WriteLog("SPEECH!", "Alt {0} {1}", alt.Text, alt.Confidence);
                }

                var cmd = Speech.Commands.FirstOrDefault(x => x.Command == "SORRY");
                if (cmd != null)
                    PlaySpeechResponse(cmd);
            }
        }

        /// <summary>
        /// Rebuilds the active grammar with the current play items and frames and swaps it into the
        /// running recognizer.
        /// </summary>
        public void ReloadGrammar(ScreenDescriptor MyScrDesc, List<PlayItem> playItems, List<PlayerFrame> frames)
        {
            if (sr == null)
                return;

            // Records whether a grammar was already loaded; this decides between starting
            // recognition fresh and swapping grammars through update requests.
            var IS_LOADED = ActiveGrammar != null;
            Logger.WriteLog("SPEECH","Reload");
            try
            {
                // The old grammar is not unloaded directly: the request travels as the UserToken
                // of RequestRecognizerUpdate, and Sr_RecognizerUpdateReached unloads it once the
                // recognizer pauses.
                if (IS_LOADED)
                    sr.RequestRecognizerUpdate(new SpeechRecognizerUpdateRequest
                    {
                        UpdateType = SpeechRecognizerUpdateType.UnloadGrammar,
                        Grammar = ActiveGrammar
                    });

                // ActiveGrammar is replaced at once while the queued request still holds the old
                // grammar; if the new one is null, the old one is still unloaded and the next
                // reload takes the StartSpeechRecognition path.
                ActiveGrammar = BuildGrammar(MyScrDesc, playItems, frames);

                if (ActiveGrammar != null)
                {
                    // No grammar was loaded before, so Load never started recognition; starting
                    // now also loads the listening grammar.
                    if (!IS_LOADED)
                    {
                        StartSpeechRecognition();
                    }
                    else
                    {
                        // Same enable rule as in StartSpeechRecognition, so a reload while in
                        // listening mode keeps the new grammar off.
                        ActiveGrammar.Enabled = !(ListeningGrammar?.Enabled == true);
                        sr.RequestRecognizerUpdate(new SpeechRecognizerUpdateRequest
                        {
                            UpdateType = SpeechRecognizerUpdateType.LoadGrammar,
                            Grammar = ActiveGrammar
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLog("SPEECH", e);
            }
        }

        /// <summary>
        /// Runs when the recognizer reaches an update point; tokens that are not our request type
        /// are ignored, and failures, including an unknown update type, are only logged.
        /// </summary>
        private void Sr_RecognizerUpdateReached(object sender, RecognizerUpdateReachedEventArgs e)
        {
            if (!(e.UserToken is SpeechRecognizerUpdateRequest upd))
                return;

            try
            {
                switch (upd.UpdateType)
                {
                    case SpeechRecognizerUpdateType.UnloadGrammar:
                        Logger.WriteLog("SPEECH", "Unload");
                        sr.UnloadGrammar(upd.Grammar);
                        break;
                    case SpeechRecognizerUpdateType.LoadGrammar:
                        Logger.WriteLog("SPEECH", "Load");
                        sr.LoadGrammar(upd.Grammar);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SPEECH", ex);
            }
        }
        
        #region BUILD GRAMMAR 
        /// <summary>
        /// Returns null when Speech or its commands are missing, or when no section added a phrase;
        /// the stop-listening phrases alone never set hasGrammar. Every alternative sits under one
        /// "Command" key whose value is the command name, and child keys carry quote, frame, media
        /// or trigger values.
        /// </summary>
        private Grammar BuildGrammar(ScreenDescriptor MyScrDesc, List<PlayItem> playItems = null, List<PlayerFrame> frames = null)
        {
            var hasGrammar = false;
            var allChoices = new Choices();
            if (Speech?.Commands != null)
            {
                #region BUILD COMMANDS
                // Disabled commands and the reserved names in SPEECH_RESERVED_COMMANDS get no
                // phrases here.
                foreach (var speechCommand in Speech.Commands.Where(x =>
                             x.Enabled && !SpeechData.SPEECH_RESERVED_COMMANDS.Contains(x.Command)))
                {
                    var choices = new Choices();
                    foreach (var req in speechCommand.Requests.Where(x => !string.IsNullOrEmpty(x)))
                    {
                        // A request without '*' is matched as a literal phrase.
                        if (!req.Contains("*"))
                        {
                            choices.Add(req);
                            continue;
                        }

                        // The text before the first '*' is a prefix, free dictation follows under
                        // key "quote", and the text after it is an optional suffix; later segments
                        // are ignored. For example, "say * please" gives "say", then dictation,
                        // then "please", while "remember *" has an empty suffix and none is
                        // appended.
                        var splitReq = req.Split('*');
                        var gb = new GrammarBuilder();
                        gb.Append(splitReq[0].Trim());

                        var dict = new GrammarBuilder();
                        dict.AppendDictation();

                        gb.Append(new SemanticResultKey("quote", dict));
                        if (splitReq.Length > 1 && !string.IsNullOrWhiteSpace(splitReq[1]))
                            gb.Append(splitReq[1].Trim());

                        choices.Add(gb);
                    }

                    // Wrapping every request of a command in its name makes that name the value of
                    // the "Command" key.
                    allChoices.Add(
                        new GrammarBuilder(new SemanticResultValue(choices, speechCommand.Command)));
                    hasGrammar = true;
                }
                #endregion


                #region BUILD FRAMES
                // A frame name is split on ';' into spoken aliases, with blanks dropped, so
                // "left;main" lets both words select the same FrameID; a null frames list gives an
                // empty array.
                var frms = frames?.Where(f => !string.IsNullOrEmpty(f.Name))
                        .Select(item => new { Names = ((item?.Name ?? "").Split(';').Where(x => !string.IsNullOrEmpty(x.Trim())).ToArray()), FrameID = item.FrameID })
                        .Where(item => item.Names.Length > 0).Select(f =>
                    new SemanticResultValue(new Choices(f.Names), f.FrameID).ToGrammarBuilder()).ToArray()
                    ?? new GrammarBuilder[] { };

                if (Speech.EnableFrameCommands && frms.Length > 0)
                {
                    var frameMediaGB = new GrammarBuilder();
                    // The spoken verb sets the command: Play and Resume map to PLAY FRAME, Pause
                    // and Stop to PAUSE FRAME.
                    frameMediaGB.Append(new Choices(
                            new SemanticResultValue("Play", "PLAY FRAME")
                            , new SemanticResultValue("Resume", "PLAY FRAME")
                            , new SemanticResultValue("Pause", "PAUSE FRAME")
                            , new SemanticResultValue("Stop", "PAUSE FRAME")
                        )
                    );

                    // The word "frame" is optional, so both "Pause left" and "Pause frame left"
                    // match.
                    frameMediaGB.Append("frame", minRepeat: 0, maxRepeat: 1);

                    frameMediaGB.Append(new SemanticResultKey("frame", new Choices(frms)));

                    allChoices.Add(frameMediaGB);
                    hasGrammar = true;
                    // The frame map is rebuilt keyed by FrameID; a duplicate FrameID makes
                    // ToDictionary throw, and the caller's catch logs it.
                    Speech.Frames = frames.ToDictionary(x => x.FrameID);
                }
                #endregion

                #region BUILD PLAYLIST MEDIA
                if (playItems != null && Speech.EnableMediaCommands)
                {
                    // The existing frame map is kept when no new frames are supplied and one
                    // already exists.
                    if (Speech.Frames == null || frames != null)
                        Speech.Frames = frames.ToDictionary(x => x.FrameID);

                    var mediaGB = new GrammarBuilder();
                    mediaGB.Append(new SemanticResultValue(new Choices("Play", "Open", "Show", "Display"), "OPEN MEDIA"));

                    // Each play item with a voice name gives its ';'-split aliases together with
                    // its ID and frame.
                    var medItems = playItems.Where(x => !string.IsNullOrEmpty(x.VoiceName))
                        .Select(item => new
                        {
                            Names = (item.VoiceName ?? "")
                                .Split(';')
                                .Where(x => !string.IsNullOrEmpty(x.Trim()))
                                .ToArray(),
                            PlayItemID = item.ID,
                            FrameID = item.FrameID
                        })
                        .Where(item => item.Names.Length > 0);


                    // Count() runs the lazy query once, and the foreach below runs it again.
                    if (medItems.Count() > 0)
                    {
                        var mediaChoices = new Choices();
                        foreach (var medItem in medItems)
                        {
                            var medBldr = new GrammarBuilder();
                            medBldr.Append(new Choices(medItem.Names));
                            
                            //Play X on frame Y
                            var medFrameBldr = new GrammarBuilder();
                            // Optional "on/in [frame] <name>" suffix; the spoken name is the
                            // frame's whole Name, unsplit. Every item's FrameID must be in the
                            // frame map, otherwise the lookup throws.
                            medFrameBldr.Append(new Choices("on", "in"));
                            medFrameBldr.Append("frame", minRepeat: 0, maxRepeat: 1);
                            medFrameBldr.Append(new SemanticResultKey("frame", 
                                new SemanticResultValue(this.Speech.Frames[medItem.FrameID].Name, medItem.FrameID)));
                            
                            // Because the suffix is optional, "Play intro" alone matches; the
                            // handler always plays on the item's own frame either way.
                            medBldr.Append(medFrameBldr, minRepeat: 0, maxRepeat: 1);

                            //add to choices
                            mediaChoices.Add(new SemanticResultValue(medBldr, medItem.PlayItemID));
                        }

                        // The value under the "media" key is the play item ID that the OPEN MEDIA
                        // case looks up.
                        mediaGB.Append(new SemanticResultKey("media", mediaChoices));

                        allChoices.Add(mediaGB);
                        hasGrammar = true;
                        // The play item map is set only when at least one item has a spoken name.
                        Speech.PlayItems = playItems.ToDictionary(x => x.ID);
                    }
                }
                #endregion


                #region BUILD TRIGGER PLAYLISTS
                if (Speech.EnableTriggerCommands)
                {
                    // Each file in trigger.json that has a voice name becomes aliases valued by
                    // its index in the file list; OPEN PLAYLIST sends that index to the service.
                    var keyFile = Path.Combine(EMSConsts.GetPlaylistPath(), "trigger.json");
                    if (File.Exists(keyFile))
                    {
                        var key = JsonConvert.DeserializeObject<EmsKey>(File.ReadAllText(keyFile));
                        var playlistItems = key.Files.Where(f => !string.IsNullOrEmpty(f.VoiceName))
                            .Select(item => new
                            {
                                Names = (item.VoiceName ?? "")
                                    .Split(';')
                                    .Where(x => !string.IsNullOrEmpty(x.Trim()))
                                    .ToArray(),
                                Index = key.Files.IndexOf(item),
                            })
                            .Where(item => item.Names.Length > 0);
                        
                        if (playlistItems.Count() > 0)
                        {
                            var trgGB = new GrammarBuilder();
                            trgGB.Append(new SemanticResultValue(new Choices("Play", "Open", "Show", "Display"), "OPEN PLAYLIST"));

                            // The word "playlist" is optional, as with "frame" above.
                            trgGB.Append("playlist", minRepeat: 0, maxRepeat: 1);
                            trgGB.Append(new SemanticResultKey("trigger", 
                                new Choices(
                                    playlistItems.Select(f => new SemanticResultValue(new Choices(f.Names), f.Index).ToGrammarBuilder()).ToArray())
                                )
                            );

                            allChoices.Add(trgGB);
                            hasGrammar = true;
                        }
                    }
                }
                #endregion
                
                // The stop-listening phrases go into the active grammar, so saying them while
                // active switches back to listening mode.
                if (Speech.EnableWhenListening)
                {
                    var cmd = Speech.StopListeningCommand;

                    allChoices.Add(new GrammarBuilder(new SemanticResultValue(new Choices(cmd.Requests.ToArray()), cmd.Command)));
                }

                if (hasGrammar)
                {
                    // This builder exists only to log the phrase list; the grammar that is
                    // returned is built separately below.
                    var gb = new GrammarBuilder(new SemanticResultKey("Command", allChoices));
                    Logger.WriteLog("GRAMMAR", gb.DebugShowPhrases);
                }

                return hasGrammar ? new Grammar(new GrammarBuilder(new SemanticResultKey("Command", allChoices))) : null;
            }
            return null;
        }
        #endregion

        #region RECOGNITION
        /// <summary>
        /// Async void event handler: the frame calls are awaited, and any exception is caught and
        /// logged. The fallback is SORRY; a named command replaces it only when the result's
        /// confidence reaches that command's RequiredConfidence, so at 0.6 against 0.7 SORRY is
        /// answered.
        /// </summary>
        private async void Sr_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            SpeechResponse response = null;
            try
            {
                Logger.WriteLog("SPEECH", "{0} {1}", e.Result.Text, e.Result.Confidence);
                foreach (var alt in e.Result.Alternates)
                {
                    Logger.WriteLog("SPEECH", "Alt {0} {1}", alt.Text, alt.Confidence);
                }

                var command = Speech.Commands.FirstOrDefault(x => x.Command == "SORRY");

                // A result with no "Command" key gets an empty value, which keeps the fallback
                // command.
                var recog = e.Result.Semantics.ContainsKey("Command") ? e.Result.Semantics["Command"] : new SemanticValue("");
                var commandName = recog.Value as string;
                if (!string.IsNullOrEmpty(commandName))
                    command = Speech.Commands.FirstOrDefault(x => x.Command == commandName && e.Result.Confidence >= x.RequiredConfidence) ?? command;

                if (command != null)
                {
                    // The response is spoken before the command acts, and any dictated quote fills
                    // the '*' slot of the response.
                    response = PlaySpeechResponse(command, recog.ContainsKey("quote") ? recog["quote"].Value as string : null);


                    switch (command.Command)
                    {
                        #region QUIT
                        case "QUIT":
                            Service.Close();
                            break;
                        #endregion

                        #region SORRY
                        case "SORRY":
                            //nothing to do here
                            break;
                        #endregion

                        #region REPEAT
                        // Speaks the previous response again; REPEAT's own response has already
                        // been played above.
                        case "REPEAT":
                            if (PreviousResponse != null && ss != null)
                                ss.SpeakAsync(PreviousResponse.Response);
                            break;
                        #endregion

                        #region PLAY FRAME
                        case "PLAY FRAME":
                            // A missing key or a value that is not an int gives null, and nothing
                            // happens.
                            var frid = recog.ContainsKey("frame") ? recog["frame"].Value as int? : null;
                            if (frid != null && Speech.Frames.ContainsKey(frid.Value))
                            {
                                await this.Speech.Frames[frid.Value].Resume(false);
                            }
                            break;
                        #endregion

                        #region PAUSE FRAME
                        case "PAUSE FRAME":
                            var frid2 = recog.ContainsKey("frame") ? recog["frame"].Value as int? : null;
                            if (frid2 != null && Speech.Frames.ContainsKey(frid2.Value))
                            {
                                await this.Speech.Frames[frid2.Value].Pause(false);
                            }
                            break;
                        #endregion

                        #region OPEN MEDIA
                        case "OPEN MEDIA":
                            var mediaid = recog.ContainsKey("media") ? recog["media"].Value as int? : null;
                            if (mediaid != null && Speech.PlayItems.ContainsKey(mediaid.Value))
                            {
                                var playItem = Speech.PlayItems[mediaid.Value];
                                // The item is preloaded before its frame plays it.
                                playItem.Preload(false);
                                // The item plays on its own FrameID, whatever frame was spoken.
                                if (Speech.Frames.ContainsKey(playItem.FrameID))
                                {
                                    await Speech.Frames[playItem.FrameID].PlayMedia(playItem);
                                }
                            }
                            break;
                        #endregion

                        #region OPEN PLAYLIST
                        case "OPEN PLAYLIST":
                            var keyid = recog.ContainsKey("trigger") ? recog["trigger"].Value as int? : null;
                            if (keyid != null)
                            {
                                // The trigger index is passed to the service as a string.
                                Service.RefreshEMS("KEY", $"{keyid}");
                            }
                            break;
                        #endregion

                        #region START
                        // Both grammars exist only when EnableWhenListening built a listening
                        // grammar; START wakes the active grammar and STOP below puts it back to
                        // sleep.
                        case "START":
                            if (ListeningGrammar != null && ActiveGrammar != null)
                            {
                                ActiveGrammar.Enabled = true;
                                ListeningGrammar.Enabled = false;
                            }
                            break;
                        #endregion

                        #region STOP
                        case "STOP":
                            if (ListeningGrammar != null && ActiveGrammar != null)
                            {
                                ActiveGrammar.Enabled = false;
                                ListeningGrammar.Enabled = true;
                            }
                            break;
                        #endregion

                        default:
                            Logger.WriteLog("SPEECH", "Unknown Command {0}", commandName);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("SPEECH", ex);
            }

            // PreviousResponse changes only when the response has text, so REPEAT always has
            // something to say.
            if (response?.Response != null)
            {
                PreviousResponse = response;
            }
        }

        /// <summary>
        /// Plays every tone, then speaks a response chosen at random by weight and returns it.
        /// </summary>
        private SpeechResponse PlaySpeechResponse(SpeechCommand command, string quote = null)
        {
            if (command.Tones != null)
            {
                foreach (var t in command.Tones)
                {
                    MusicTone.Beep(t.Tone, t.Duration);
                }
            }

            // A command with no responses returns the previous response without speaking it.
            var response = this.PreviousResponse;
            if (command.Responses != null)
            {
                // Weighted pick: with weights 5, 3 and 2 the sum is 10 and the index falls in 0–9;
                // an index of 7 leaves 2 after the 5, then -1 after the 3, so the weight-3
                // response is chosen. If all weights are 0, Next(0) returns 0 and no response
                // matches.
                int responseIndex = r.Next(command.Responses.Sum(r => r.Probability));
                response = command.Responses.OrderByDescending(r => r.Probability).FirstOrDefault(r => (responseIndex -= r.Probability) < 0);
                if (response != null && ss != null)
                {
                    //*quote*
                    if (!response.Response.Contains('*'))
                        ss.SpeakAsync(response.Response);
                    else
                    {
                        // A '*' marks where the quote goes: "You said * ok" with quote "hello"
                        // queues "You said", "hello", "ok"; extra segments follow with no quote
                        // between them.
                        var split = response.Response.Split('*');
                        ss.SpeakAsync(split[0].Trim());
                        if (!string.IsNullOrEmpty(quote))
                            ss.SpeakAsync(quote);
                        for (int i = 1; i < split.Length; i++)
                        {
                            ss.SpeakAsync(split[i].Trim());
                        }
                    }
                }
            }

            return response;
        }
        #endregion

        /// <summary>
        /// Tags the two kinds of update queued through RequestRecognizerUpdate.
        /// </summary>
        public enum SpeechRecognizerUpdateType
        {
            UnloadGrammar,
            LoadGrammar
        }
        /// <summary>
        /// Passed as the UserToken of an update request; carries the grammar to load or unload at
        /// the update point.
        /// </summary>
        public class SpeechRecognizerUpdateRequest
        {
            public SpeechRecognizerUpdateType UpdateType;
            public Grammar Grammar;
        }
    }
}
