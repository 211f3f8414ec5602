/*
 * Shows the stored server URL, application ID and block IDs in entries when the page is built.
 * Login asks the server for the named account and, if the password matches, fills the application
 * ID and blocks entries from that record. Nothing from login is stored until Save is confirmed.
 * The server URL is stored separately through its own confirm dialog.
 */
using static jalsaVio.BusinessObjects;

namespace jalsaVio;

public partial class Settings : ContentPage
{
    public Settings()
	{
		// Must run before the entries are set, since it creates them.
		InitializeComponent();
            eserver.Text= new BusinessObjects.AlphaFramework.Server().Read();
        
            applicationID.Text= new BusinessObjects.BO.ApplicationID().Read();
            blocks.Text = new BusinessObjects.BO.BlocksID().Read();
    }
    string GetDevicePrefixIp()
    {
        string s = new AlphaFramework().GetIPAddress();
        if (s.Length > 0)
        {
            int i = s.Length;
            i = s.Length - 1;

            for (; i > 4; i--)

            {

                if (s.Substring(i, 1).Equals("."))
                {
                    break;
                }

            }
            s = s.Substring(0, i) + ".";
        }
        return s;
    }

    private void Login_Clicked(object sender, EventArgs e)
    {
       string un= uname.Text;
       string pass= password.Text;
       string url;
       Msg.Text = "";
        if (un.Trim().Length>0 && pass.Trim().Length > 0 )
        {
            // The query is appended directly to the stored server URL, so that URL must end with a
            // path separator. Only the user name is escaped.
            url = new BusinessObjects.AlphaFramework.Server().Read() + "getmethod.aspx?d=BOEEvent&c=Accounts&f=Read&t=[string][Boolean]&p=[" + Uri.EscapeDataString(un) + "][False]&fs=Fields";
            
            var account =     new dataLayer().GetDataSet(url);
            if (account != null)
            {
                // Cleared once any response arrives, so a failed login leaves both entries empty.
                applicationID.Text = "";
                blocks.Text = "";

                if (account.Tables.Count > 0)
                {
                    if (account.Tables[0].Rows.Count > 0)
                    {
                        // Compares the first row's PassW column with the typed password, using an
                        // exact, case-sensitive match.
                        if (account.Tables[0].Rows[0]["PassW"].ToString().Equals(pass))
                        {
                           
                        
                        Msg.Text = "Login successful !";
                        applicationID.Text = account.Tables[0].Rows[0]["Application"].ToString();
                        blocks.Text = account.Tables[0].Rows[0]["AccountType"].ToString();
                        SplitString(blocks.Text);
                        }
                        else
                        {
                            Msg.Text = "Password incorrect !";
                            
                        }
                    }
                    else
                    {
                        Msg.Text = "Incorrect Account !";
                    }
                }
                else
                {
                    Msg.Text = "Incorrect Account !";
                }
            }
            else
            {
                Msg.Text = "No Response ";
            }
        }
        else
        {
            Msg.Text = "Empty User Name or Password ";
        }
    }

    public string[] SplitString(string input)
    {
        return input.Split(';');
    }

    private async void Save_Clicked(object sender, EventArgs e)
    {
        string app,blo;
        app = applicationID.Text.Trim();
        blo = blocks.Text.Trim();
        // Save is refused only when both are empty. If just one is empty, it is saved as an empty
        // value.
        if (app.Length==0 && blo.Length == 0)
        {
            Msg.Text = "Application ID and Blocks are both Empty !! ";
            return;
        }
        var answer = await

        DisplayAlert("Confirm & Save ApplicationID, BlockIDs !", "Are you sure ?", "Yes", "No");
        if (answer)
        {
            
            new BusinessObjects.BO.BlocksID().Save(blo);
            new BusinessObjects.BO.ApplicationID().Save(app);
        }
        // Cleared whether or not the user confirmed.
        Msg.Text = "";
    }

    private async void bserver_Clicked(object sender, EventArgs e)
    {
        if (eserver.Text.Trim().Length > 0)
        {
            var answer = await

          DisplayAlert("Save Server URL !", "Are you sure ?", "Yes", "No");
            if (answer)
            {
                // Saves the untrimmed text, even though the emptiness check trimmed it.
                new BusinessObjects.AlphaFramework.Server().Save(eserver.Text);
            }
            Msg.Text = "";
        }
        else
        {
            Msg.Text = "Empty Server URL !";
        }
    }
}
