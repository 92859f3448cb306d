namespace StreamRecorders2
{
    /// <summary>
    /// Shows the program's name and version, both taken from the assembly.
    /// </summary>
    public partial class AboutMainForm : Form
    {
        public AboutMainForm()
        {
            InitializeComponent();
            lblProduct.Text = Application.ProductName;
            lblVersion.Text = "Version " + Application.ProductVersion;
        }
    }
}
