using wf = System.Windows.Forms;

namespace lhMSG
{
    /// <summary>
    /// The plug-in's information box. HasLics keeps the result of the last licence refresh.
    /// </summary>
    public static class MSG
    {
        public static bool HasLics { get; set; }

        public static void Show(string text, string caption)
        {
            wf.MessageBox.Show(text, caption);
        }
    }
}
