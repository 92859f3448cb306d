namespace StreamRecorders2
{
    /// <summary>
    /// Asks for a channel's name, stream address and whether music titles are shown; the caller
    /// reads the properties after an OK result.
    /// </summary>
    public partial class AddChannelForm : Form
    {
        public AddChannelForm()
        {
            InitializeComponent();
        }

        public string ChannelName
        {
            get => txtName.Text;
            set => txtName.Text = value;
        }

        public string ChannelUrl
        {
            get => txtUrl.Text;
            set => txtUrl.Text = value;
        }

        public bool ShowMusicTitles
        {
            get => chkShowMusicTitles.Checked;
            set => chkShowMusicTitles.Checked = value;
        }
    }
}
