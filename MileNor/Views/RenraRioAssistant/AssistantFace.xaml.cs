/*
 * A user control that, as soon as it is constructed, becomes the shared instance and speaks a
 * greeting through Speaker in a soft, medium-rate style with a female child voice preference.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Speech.Synthesis;
using MileNor.AssistantEngin;
namespace MileNor.Views.RenraRioAssistant
{
    /// <summary>
    /// Interaction logic for AssistantFace.xaml
    /// </summary>
    public partial class AssistantFace : UserControl
    {
        public static AssistantFace SingleInstance_ = null;
        public AssistantFace()
        {
            this.InitializeComponent();
            SingleInstance = this;
            PromptStyle promptStyle=new PromptStyle();
            promptStyle.Volume = PromptVolume.Soft;
            promptStyle.Rate = PromptRate.Medium;
            // SelectVoiceByHints only states a preference; if no installed voice matches the
            // hints, the synthesizer picks another voice.
            Speaker.speechSynthesizer.SelectVoiceByHints(VoiceGender.Female,VoiceAge.Child);
            Speaker.AddStyle(Speaker.GetBuilder, promptStyle).AddText("Hello renraRio users").AddText(", we're ready to Optimizes Your Business.").AddText(",would you start to sync cloud now ?").EndStyle();
            Speaker.Speak();
        }
        /// <summary>
        /// The getter builds a control only on first use, and the constructor assigns itself here
        /// too, so the most recently constructed control is the one returned.
        /// </summary>
        public static AssistantFace SingleInstance
        {
            get
            {
                if (SingleInstance_ == null)
                    SingleInstance_ = new AssistantFace();
                return SingleInstance_;
            }
            set { SingleInstance_ = value; }
        }

        private void AssistantFaceOutLine_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
    }
}
