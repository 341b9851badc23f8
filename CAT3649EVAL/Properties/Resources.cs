namespace CAT3649EVAL_7.Properties
    {
    /// <summary>
    /// The images in Resources.resx: led3 is the red LED shown while ADIM is enabled, led4 the gray LED.
    /// </summary>
    internal class Resources
        {
        private static readonly System.Resources.ResourceManager resourceMan = new System.Resources.ResourceManager("CAT3649EVAL_7.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap led3
            {
            get { return (System.Drawing.Bitmap)resourceMan.GetObject("led3"); }
            }

        internal static System.Drawing.Bitmap led4
            {
            get { return (System.Drawing.Bitmap)resourceMan.GetObject("led4"); }
            }
        }
    }
