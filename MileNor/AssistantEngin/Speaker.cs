/*
 * Speaks assistant prompts through one shared SpeechSynthesizer and PromptBuilder, and pulses a
 * border on the assistant face while speech plays. Callers chain the extension methods (clear,
 * start style, append, end style) on the builder from GetBuilder, then call Speak, which plays it
 * asynchronously only when the assistant setting is on.
 */
using System;
using System.Data.Entity;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MileNor.DataAccess;
using MileNor.Helper;
using MileNor.SyncEngin;
using TextBlock = System.Windows.Controls.TextBlock;

namespace MileNor.AssistantEngin
{
    public static class Speaker
    {

        /// <summary>
        /// Created once in the static constructor and shared by every caller; StartSession picks
        /// its voice before speaking.
        /// </summary>
        public static SpeechSynthesizer speechSynthesizer ;

        /// <summary>
        /// Holds only the latest storyboard, because each progress event replaces it.
        /// </summary>
        static Storyboard sb ;

        public static PromptBuilder promptBuilder ;

        static Speaker()
        {
            speechSynthesizer = new SpeechSynthesizer();

            promptBuilder = new PromptBuilder();

            speechSynthesizer.SpeakProgress += Synthesizer_SpeakProgress;








        }


        public static PromptBuilder GetBuilder { get => promptBuilder; set => promptBuilder = value; }


        /// <summary>
        /// Opens a style section; text appended before EndStyle is spoken with that style.
        /// </summary>
        public static PromptBuilder AddStyle(this PromptBuilder promptBuilder, PromptStyle promptStyle)
        {
            promptBuilder.StartStyle(promptStyle);
            return promptBuilder;
        }


        public static PromptBuilder AddText(this PromptBuilder promptBuilder, string Text)
        {
            promptBuilder.AppendText(Text); return promptBuilder;
        }


        /// <summary>
        /// Empties the shared builder so a new prompt does not replay the previous one.
        /// </summary>
        public static PromptBuilder RestText(this PromptBuilder promptBuilder)
        {
            promptBuilder.ClearContent(); return promptBuilder;
        }


        public static PromptBuilder EndStyle(this PromptBuilder promptBuilder)
        {
            promptBuilder.EndStyle(); return promptBuilder;
        }


        public static void Speak()
        {

            // The setting is trimmed and lowercased, so " TRUE " enables speech and any other
            // value makes Speak do nothing.
            if (UserSettings.GetSetting("CHActivatePersonalAssistant").Trim().ToLower() == "true")
                speechSynthesizer.SpeakAsync(promptBuilder);
        }



        public static void Stop()
        {
            speechSynthesizer.SpeakAsyncCancelAll();
        }


        static void Synthesizer_SpeakProgress(object sender, SpeakProgressEventArgs e)
        {

            // Dispatcher.Invoke runs the animation work on the face's UI thread, which WPF
            // requires for its elements.
            ViewNavigation.AssistantFace.Dispatcher.Invoke(() =>
            {
                sb = new Storyboard();


                // The default fill behavior keeps the border at 50 after the 0.4 second pulse, and
                // the next progress event restarts it from 20.
                var animation = new ThicknessAnimation()
                {

                    From = new Thickness(20),
                    To = new Thickness(50),

                    Duration = TimeSpan.FromSeconds(0.4)

                }; Storyboard.SetTarget(animation, ViewNavigation.AssistantFace.AssistantFaceInnerLine);
                Storyboard.SetTargetProperty(animation, new PropertyPath(Border.BorderThicknessProperty));
                sb.Children.Add(animation);
                sb.Begin();
            });
        }
    }
}
