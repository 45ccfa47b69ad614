namespace WizardControls.Properties
{
    /// <summary>
    /// The wizard controls' texts (Resources.resx): the headings of the filter grids, and the
    /// captions of their rows by prefix and key.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("WizardControls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
