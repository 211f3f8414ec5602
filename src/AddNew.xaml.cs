/*
 * A modal page for adding either a dashboard URL or a block entry, with the picker choosing the
 * mode: index 0 shows the URL grid and any higher index shows the block grid. Save checks that the
 * fields are filled and, for blocks, that the permitted list allows the ID. It then stores the
 * entry through ZoomURL.Save with the picker index as its type string and closes the page. Load
 * fills the ID or URL field from a shortcut lookup, and typing a shortcut copies it into the
 * matching description.
 */
namespace jalsaVio;

public partial class AddNew : ContentPage
{
	public AddNew()
	{
		InitializeComponent();
        // Starting at index 0 opens the page in dashboard mode.
        myPicker.SelectedIndex = 0;
        myPicker.SelectedItem = "URL Dashboard";
    }

    private void myPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        int mySelectedIndex = myPicker.SelectedIndex;
        // Any index above 0 counts as block mode, so index 1 and index 2 both show the block grid.
        if ( mySelectedIndex > 0 )
        {
            BlockID();
        }
        else
        {
            URLDashboard();
        }
    }
    private void URLDashboard()
    {
        myGridURL.IsVisible = true;
        myGridBlock.IsVisible = false;
        lTitle.Text = " e-IoT | ADD NEW Dashboard";
    }
    private void BlockID()
    {
        myGridURL.IsVisible = false;
        myGridBlock.IsVisible = true;
        lTitle.Text = " e-IoT | ADD NEW Block";
    }

    /// <summary>
    /// Closes the page without saving and without sending ReloadData.
    /// </summary>
    async private void Cancel_Clicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }

    async private void Save_Clicked(object sender, EventArgs e)
    {
        int mySelectedIndex = myPicker.SelectedIndex;
        if ( mySelectedIndex > 0)
        {
            BusinessObjects.BO.ZoomURL zoomURL = new BusinessObjects.BO.ZoomURL();
            // Trim makes whitespace-only entries count as empty, so "   " fails this check.
            if ( block.Text.Trim().Length > 0 && blockdescription.Text.Trim().Length > 0 )
            {
                BusinessObjects.BO.BlocksID blocksID = new BusinessObjects.BO.BlocksID();
                string permittedBlocks = blocksID.Read();
                // Saving goes ahead when the permitted list read back (IDs split by ';') holds the
                // typed ID, is empty, or is exactly "User".
                if (permittedBlocks.Trim().Split(';').Contains(block.Text) || permittedBlocks.Trim().Equals("") || permittedBlocks.Trim().Equals("User"))
                {
                    // The picker index becomes the saved type string, for example "1" for a block;
                    // dashboards are saved with "0".
                    zoomURL.Save(mySelectedIndex.ToString(), block.Text, blockdescription.Text);
                    await Navigation.PopModalAsync();

                }
                else
                {
                    Message.Text = "You do not have permissions for this block !";
                }
            }
            else
            {
                Message.Text = "Please complete all fields";
            }
        }
        else
        {
            BusinessObjects.BO.ZoomURL zoomURL = new BusinessObjects.BO.ZoomURL();
            if ( dashboard.Text.Trim().Length > 0 && Dashboarddescription.Text.Trim().Length >0)
            {
                zoomURL.Save(mySelectedIndex.ToString(), dashboard.Text, Dashboarddescription.Text);
                await Navigation.PopModalAsync();
            }
            else
            {
                Message.Text = "Please complete all fields";
            }
        }
        // Runs after either branch, so the message is sent even when validation failed and the
        // page stayed open.
        MessagingCenter.Send<Object>(this, "ReloadData");

    }

    private void Load_Clicked(object sender, EventArgs e)
    {
        if (myPicker.SelectedIndex > 0)
        {
            BusinessObjects.BO businessObjects = new BusinessObjects.BO();
            string result = businessObjects.ReadBlockFromShortcut(shortcutBlock.Text).Trim();
            // A lookup result of "/False>" is handled the same as an empty result, and the field
            // is cleared.
            if (result.Trim().Length > 0 && !result.Trim().Equals("/False>"))
            {
                block.Text = result;
                Message.Text = "  The Block ID readed !";
            }
            else
            {
                Message.Text = "  No Data !";
                block.Text = "";
            }
        }
        else
        {
            BusinessObjects.BO businessObjects = new BusinessObjects.BO();
            string result = businessObjects.ReadDashboardFromShortcut(shortcutDashboard.Text).Trim();
            if (result.Trim().Length > 0 && !result.Trim().Equals("/False>"))
            {
                dashboard.Text = result;
                Message.Text = "  The URL Dashbord readed !";
            }
            else
            {
                Message.Text = "  No Data !";
                dashboard.Text ="";
            }
        }
    }

    private void shortcutDashboard_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Each keystroke overwrites the description, so any text typed there earlier is replaced
        // by the shortcut.
        Dashboarddescription.Text = shortcutDashboard.Text;
    }

    private void shortcutBlock_TextChanged(object sender, TextChangedEventArgs e)
    {
        blockdescription.Text = shortcutBlock.Text;
    }
}
