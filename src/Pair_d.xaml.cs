/*
 * Shows the devices of one IoT block as editable cards in a two-column grid, after checking that
 * the stored block is in the user's permitted block list. The constructor runs the check, then
 * GetData reads the block name and the device table and calls CreateGridItems once per row. Each
 * card lets the user edit the comments and four clock intervals and save them through Update,
 * which asks for confirmation first. Sensors and Relays buttons appear only for devices that
 * report such items, and they push the matching page.
 */
using System;
using System.Data;
using static jalsaVio.BusinessObjects.BO;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace jalsaVio;
public partial class Pair_d : ContentPage
{
    /// <summary>
    /// Both ids are read once when the page is built and are shared by GetData and Update for every
    /// card.
    /// </summary>
    private string applicationId = new ApplicationID().Read();
    private string blockId = new IoTBlock().Read();

    public Pair_d()
    {
        InitializeComponent();
        string blocks = new BlocksID().Read();
        // The list is separated by semicolons, so with blocks "A;B" and blockId "B" access is
        // granted; a blank list or the exact text User also passes.
        if (blocks.Trim().Split(';').Contains(blockId) || blocks.Trim().Equals("") || blocks.Trim().Equals("User"))
        {
            GetData();
            return;
        }
        // In this branch GetData never runs, so no cards are built.
        Result.Text = "You do not have permissions for this block !";
    }

    private void GetData()
    {
        try
        {
            Heading.Text = "Please Wait !";
            // If this read throws, the catch below replaces the wait text in Heading.
            Blocks.Item block = new Blocks().Read(blockId, applicationId);
            Heading.Text = block.name;

            // Two equal star columns let cards fill left, right, left, right as the index grows.
            myGrid.ColumnDefinitions.Clear();
            myGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            myGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            DataTable devices = new Devices().ReadZoomBlock(blockId, applicationId);
            // A null table means the read failed, but any exception, such as a non-numeric
            // interval or count, lands in the catch; cards already added stay on screen.
            if (devices != null)
            {
                for (int i = 0; i < devices.Rows.Count; i++)
                {
                    DataRow row = devices.Rows[i];
                    // The row index decides the grid cell, and sc and rc are the sensor and relay
                    // counts that decide which buttons appear.
                    CreateGridItems(i,
                        row["id"].ToString(),
                        row["Description"].ToString(),
                        row["Comments"].ToString(),
                        Convert.ToDouble(row["InterValA"]),
                        Convert.ToDouble(row["InterValD"]),
                        Convert.ToDouble(row["InterValP"]),
                        Convert.ToDouble(row["InterValR"]),
                        Convert.ToInt16(row["sc"]),
                        Convert.ToInt16(row["rc"]));
                }
            }
            else
            {
                Heading.Text = "Error on Reading Data !!";
            }
        }
        catch
        {
            Heading.Text = "Error on Reading Data !!";
        }
    }

    private void CreateGridItems(int i, string id, string description, string comments, double intervalA, double intervalD, double intervalP, double intervalR, int CountSensors, int CountRelays)
    {
        // A 485-unit row is added only on even indexes, so the odd item after it reuses that row;
        // for example i=3 goes to column 1, row 1, the row created for i=2.
        if (i % 2 == 0)
            myGrid.AddRowDefinition(new RowDefinition { Height = 485 });
        int column = i % 2;
        int row = i / 2;

        Border card = new Border
        {
            Background = Brush.WhiteSmoke,
            Stroke = Brush.Transparent,
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(5) },
            Margin = new Thickness(10),
            Shadow = new Shadow
            {
                Brush = Brush.LightGray,
                Offset = new Point(20, 20),
                Radius = 20,
                Opacity = 0.8f
            }
        };
        // The card, the details grid and the buttons all share this one cell and are stacked in
        // the order added, so the card is drawn behind the rest.
        myGrid.Add(card, column, row);

        Grid details = new Grid { Margin = new Thickness(20) };
        // Seven 55-unit rows hold ID, Description, Comments and the four clocks, in that order.
        for (int r = 0; r < 7; r++)
        {
            details.RowDefinitions.Add(new RowDefinition { Height = 55 });
        }
        details.ColumnDefinitions.Add(new ColumnDefinition(150));
        details.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        // These local helpers capture details, so every label and editor they make lands in this
        // card's grid.
        Label AddLabel(string text, int col, int r, double top)
        {
            Label label = new Label
            {
                Text = text,
                HeightRequest = double.NaN,
                WidthRequest = double.NaN,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                TextColor = Color.FromRgb(0, 0, 0),
                Margin = new Thickness(5, top, 5, 5)
            };
            details.Add(label, col, r);
            return label;
        }

        Editor AddEditor(string text, int r)
        {
            Editor editor = new Editor
            {
                Text = text,
                HeightRequest = double.NaN,
                WidthRequest = double.NaN,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromRgba(0, 0, 0, 0),
                TextColor = Color.FromRgb(0, 0, 0),
                Margin = new Thickness(5)
            };
            details.Add(editor, 1, r);
            return editor;
        }

        // Captions go in column 0 and values in column 1; rows that hold an editor use a top
        // margin of 15 instead of 5.
        AddLabel("ID:", 0, 0, 5);
        AddLabel(id, 1, 0, 5);
        AddLabel("Description:", 0, 1, 5);
        AddLabel(description, 1, 1, 5);
        AddLabel("Comments:", 0, 2, 15);
        Editor Comments = AddEditor(comments, 2);
        AddLabel("Analog Clock:", 0, 3, 15);
        Editor InterValA = AddEditor(intervalA.ToString(), 3);
        AddLabel("Digital Clock:", 0, 4, 15);
        Editor InterValD = AddEditor(intervalD.ToString(), 4);
        AddLabel("Parameters Clock:", 0, 5, 15);
        Editor InterValP = AddEditor(intervalP.ToString(), 5);
        AddLabel("Relays Clock:", 0, 6, 15);
        Editor InterValR = AddEditor(intervalR.ToString(), 6);

        myGrid.Add(details, column, row);

        // Buttons sit at the bottom of the cell, and their left margins of 20, 115 and 230 place
        // up to three side by side.
        Button MakeButton(string text, double width, double left)
        {
            return new Button
            {
                Text = text,
                WidthRequest = width,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(left, 0, 0, 20),
                BorderWidth = 0
            };
        }

        Button updateButton = MakeButton("Update", 85, 20);
        // The handler captures this card's id and editors, so saving only touches this device;
        // text that is not a number raises FormatException and shows a message instead of saving.
        updateButton.Clicked += (sender, args) =>
        {
            try
            {
                Update(id, Comments.Text,
                    Convert.ToDouble(InterValA.Text),
                    Convert.ToDouble(InterValD.Text),
                    Convert.ToDouble(InterValP.Text),
                    Convert.ToDouble(InterValR.Text));
            }
            catch (FormatException)
            {
                Result.Text = "The clocks must be numbers !";
            }
        };
        myGrid.Add(updateButton, column, row);

        if (CountSensors > 0)
        {
            // With a count of 3 the caption becomes Sensors(3).
            Button sensorsButton = MakeButton("Sensors(@i)".Replace("@i", CountSensors.ToString()), 105, 115);
            sensorsButton.Clicked += (sender, args) =>
            {
                // Heading.Text is read when the button is clicked, so it passes the block name set
                // by GetData.
                LoadSensors(id, description, Heading.Text);
            };
            myGrid.Add(sensorsButton, column, row);
        }

        if (CountRelays > 0)
        {
            Button relaysButton = MakeButton("Relays(@i)".Replace("@i", CountRelays.ToString()), 100, 230);
            relaysButton.Clicked += (sender, args) =>
            {
                LoadRelays(id, description, Heading.Text);
            };
            myGrid.Add(relaysButton, column, row);
        }
    }

    /// <summary>
    /// As an async void method, any exception from navigation cannot be awaited by its callers.
    /// </summary>
    public async void LoadSensors(string Id, string DeviceDescription, string BlockDescription)
    {
        await Navigation.PushAsync(new sensors(Id, DeviceDescription, BlockDescription));
    }

    public async void LoadRelays(string Id, string DeviceDescription, string BlockDescription)
    {
        await Navigation.PushAsync(new relays(Id, DeviceDescription, BlockDescription));
    }

    public async void Update(string id, string comments, double InterValA, double InterValD, double InterValP, double InterValR)
    {
        // The write happens only if the user answers Yes; No discards the edited values without a
        // message.
        if (await DisplayAlert("Alert !", "Update the data ? !!", "Yes", "No"))
        {
            // The applicationId field read when the page was built scopes the write.
            new Devices().Update(applicationId, id, comments, InterValA, InterValD, InterValP, InterValR);
        }
    }
}
