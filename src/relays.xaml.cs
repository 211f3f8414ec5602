/*
 * Shows the relays of one device as a two-column grid of cards, one card per data row, where the
 * user can edit a relay's comments, clickable flag and on-click code. The user can save those
 * edits or run the code. The constructor fills the headings and stores the device ID, then calls
 * GetData. GetData reads the rows, looks up each pin's description and hands each row with its
 * index to CreateGridItems. Each card's button handlers hold on to that card's own controls and
 * row values. Update and Run both ask the user to confirm before calling the business layer.
 */
using static jalsaVio.BusinessObjects.AlphaFramework;
using static jalsaVio.BusinessObjects.BO;
using System.Data;

namespace jalsaVio;

public partial class relays : ContentPage
{
    /// <summary>
    /// Read once when the page is created and shared by the data read, the pin lookups, Update and
    /// Run.
    /// </summary>
    string applicationId = new ApplicationID().Read();
    string deviceId;

    public relays(string ID, string DeviceDescription, string BlockDescription)
    {
        InitializeComponent();

        Heading.Text = DeviceDescription;
        SubTitle.Text = BlockDescription;

        // GetData reads deviceId, so it must be set before the call below.
        deviceId = ID;

        GetData();
    }

    private void GetData()
    {
        try
        {
            // The card layout depends on exactly two equal columns, to match the i % 2 column
            // choice in CreateGridItems.
            myGrid.ColumnDefinitions.Clear();
            myGrid.ColumnDefinitions.Add(new()
            {
                Width = GridLength.Star
            });
            myGrid.ColumnDefinitions.Add(new()
            {
                Width = GridLength.Star
            });

            // If the result is null or anything throws, the heading is replaced by the error text.
            // An empty table gives no cards and no error.
            DataTable? dataTable = new Relays().ReadZoomDevice(deviceId, applicationId);

            if (dataTable != null)
            {
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    // Looked up once per row and passed on, so that Run puts the pin's
                    // description, not the raw Pin value, in place of @Pin.
                    string pinDescription = new FilPin().ReadDescription(dataTable.Rows[i]["Pin"].ToString(), applicationId);
                    // The row index sets where the card goes in the grid.
                    CreateGridItems(i,
                                    dataTable.Rows[i]["id"].ToString(),
                                    dataTable.Rows[i]["Description"].ToString(),
                                    dataTable.Rows[i]["Controller"].ToString(),
                                    dataTable.Rows[i]["Comments"].ToString(),
                                    dataTable.Rows[i]["OnClick"].ToString(),
                                    dataTable.Rows[i]["Pin"].ToString(),
                                    dataTable.Rows[i]["Clickable"].ToString(),
                                    pinDescription);
                }
            }
            else { Heading.Text = "Error on Reading Data !!"; }
        }
        catch
        {
            Heading.Text = "Error on Reading Data !!";
        }

    }

    private void CreateGridItems(int i,
                                 string id,
                                 string description,
                                 string controller,
                                 string comments,
                                 string onclick,
                                 string pin,
                                 string clickable,
                                 string pinDescription)
    {
        // Every second card adds one row definition of 510, and the card's cell row is i / 2.
        if (i % 2 == 0)
            myGrid.AddRowDefinition(new()
            {
                Height = 510
            });


        // Worked positions: i=0 gives column 0, row 0; i=1 gives column 1, row 0; i=2 gives column
        // 0, row 1 after a second row is added.
        int column = i % 2;

        int row = i / 2;

        RoundRectangle roundRectangle = new()
        {
            CornerRadius = new CornerRadius(5),
        };

        // The border is added to the cell first, so the content grid and buttons added later to
        // the same cell draw on top of it.
        myGrid.Add(new Border
        {
            Background = Brush.WhiteSmoke,
            Stroke = Brush.Transparent,
            StrokeThickness = 1,
            StrokeShape = roundRectangle,
            Margin = new Thickness(10, 10, 10, 10),
            Shadow = new Shadow
            {
                Brush = Brush.LightGray,
                Offset = new Point(20, 20),
                Radius = 20,
                Opacity = 0.8f
            },            
        }, column, row);

        // Inner layout has four 55-high rows plus a 250-high row for the on-click code. Column 0
        // (150 wide) holds the captions and column 1 holds the values.
        Grid item = new()
        {
            Margin = new(20, 20, 20, 20)
        };
        item.RowDefinitions.Add(new()
        {
            Height = 55
        });
        item.RowDefinitions.Add(new()
        {
            Height = 55
        });
        item.RowDefinitions.Add(new()
        {
            Height = 55
        });
        item.RowDefinitions.Add(new()
        {
            Height = 55
        });
        item.RowDefinitions.Add(new()
        {
            Height = 250
        });


        item.ColumnDefinitions.Add(new()
        {
            Width = 150
        });
        item.ColumnDefinitions.Add(new()
        {
            Width = GridLength.Star
        });

        item.Add(new Label()
        {
            Text = "ID:",
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 0, 0);

        item.Add(new Label()
        {
            Text = id,
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 1, 0);

        item.Add(new Label()
        {
            Text = "Description:",
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 0, 1);
        
        item.Add(new Label()
        {
            Text = description,
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 1, 1);

        item.Add(new Label()
        {
            Text = "Comments:",
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 15, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 0, 2);

        // Kept in a variable so the Update handler can read the text as edited when the button is
        // clicked.
        Editor Comments = new Editor()
        {
            Text = comments,
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        };
        item.Add(Comments, 1, 2);

        item.Add(new Label()
        {
            Text = "Clickable:",
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 15, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 0, 3);

        Boolean isChecked = false;

        // Only the exact string "1" checks the box. Any other value, such as "True" or an empty
        // string, leaves it unchecked.
        if (clickable.Equals("1"))
        {
            isChecked = true;
        }
        CheckBox Clickable = new CheckBox()
        {
            IsChecked = isChecked,
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
        };
        item.Add(Clickable, 1, 3);

        item.Add(new Label()
        {
            Text = "On Click:",
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 15, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        }, 0, 4);

        Editor OnClick = new Editor()
        {
            Text = onclick,
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            Margin = new(5, 5, 5, 5),
            TextColor = Color.FromRgb(0, 0, 0),
        };

        item.Add(OnClick, 1, 4);

        // Added after the border so it shows above it. The buttons below share the same cell and
        // sit at its bottom left, with bottom margins of 75 and 25 so Run sits above Update.
        myGrid.Add(item, column, row);

        Button RunButton = new Button()
        {
            Text = "Run",
            WidthRequest = 85,
            HeightRequest = 40,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new(20, 0, 0, 75),
            BorderWidth = 0
        };

        // The handler reads OnClick.Text when it is clicked, so unsaved edits are what runs. The
        // controller and pin description come from the row captured when the card was built.
        RunButton.Clicked += (sender, args) =>
        {
            Run(OnClick.Text, applicationId, controller, pinDescription);
        };

        myGrid.Add(RunButton, column, row);

        Button UpdateButton = new Button()
        {
            Text = "Update",
            WidthRequest = 85,
            HeightRequest = 40,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new(20, 0, 0, 25),
            BorderWidth = 0
        };

        UpdateButton.Clicked += (sender, args) =>
        {
            // Turns the checkbox back into the same "1"/"0" form that was used when the card was
            // filled.
            string clickable_ = "0";

            if (Clickable.IsChecked)
            {
                clickable_ = "1";
            }

            // Only comments, clickable and on-click are sent. The row's id picks the record, and
            // the description cannot be edited on the card.
            Update(id, Comments.Text, clickable_, OnClick.Text);

        };

        myGrid.Add(UpdateButton, column, row);

    }

    /// <summary>
    /// async void so it can await the dialog from the button handler. Answering "No" writes
    /// nothing.
    /// </summary>
    private async void Update(string id, string comments, string clickable, string onclick)
    {
        bool answer = await DisplayAlert(
        "Alert !",
        "Update the data ? !!",
        "Yes",
        "No");

        if (answer)
        {
            new Relays().Update(applicationId, id, comments, clickable, onclick);
        }
    }

    private async void Run(string Code, string Application, string Controller, string Pin)
    {
        bool answer = await DisplayAlert(
        "Alert !",
        "Run Alarm Code ? !!",
        "Yes",
        "No");

        if (answer)
        {
            // The characters are encoded in this order: "<", then "&", then "/". For example,
            // "a<b/c&d" becomes "a~b/c&d", then "a~b/c`d", then "a~b~`c`d".
            Code = Code.Replace("<", "~");
            Code = Code.Replace("&", "`");
            Code = Code.Replace("/", "~`");

            // The placeholders are replaced after the encoding above, so the substituted values
            // are inserted as they are, without any character encoding.
            Code = Code.Replace("@Application", Application);
            Code = Code.Replace("@Controller", Controller);
            Code = Code.Replace("@Pin", Pin);

            // The string that Execute returns is shown as the body of the result dialog.
            await DisplayAlert("Code Executed !", new Code().Execute(Code),"OK");
        }
    }
}
