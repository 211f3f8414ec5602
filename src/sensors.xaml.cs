/*
 * Shows the sensors of one device as a two-column set of editable cards and lets the user save a
 * card's edits or run its alarm script. The constructor stores the device id and calls GetData,
 * which reads the device's rows through Sensors.ReadZoomDevice and passes each row, with its pin
 * description, to CreateGridItems. That method builds one card per row in myGrid and wires the
 * card's Run and Update buttons to closures over its editors. Run and Update both ask for
 * confirmation first, then call Code.Execute or Sensors.Update with the applicationId read when
 * the page is created.
 */
using static jalsaVio.BusinessObjects.AlphaFramework;
using static jalsaVio.BusinessObjects.BO;
using System.Data;

namespace jalsaVio;

public partial class sensors : ContentPage {
    string applicationId = new ApplicationID().Read();
    /// <summary>
    /// Set by the constructor before GetData runs, because GetData needs it for the query.
    /// </summary>
    string deviceId;


    /// <summary>
    /// Takes the device id plus the two texts shown as page heading and subtitle, then builds the
    /// cards at once.
    /// </summary>
    public sensors(String ID, String DeviceDescription, String BlockDescription) {
        InitializeComponent();
        Heading.Text = DeviceDescription;
        SubTitle.Text = BlockDescription;
        deviceId = ID;
        // The labels are set before loading, so a load error can overwrite Heading with the error
        // text.
        GetData();
    }

    private void GetData() {
        try {
            // Reset to two equal star columns on each load; row definitions are added later by
            // CreateGridItems, one per pair of cards.
            myGrid.ColumnDefinitions.Clear();
            myGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            myGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            DataTable dt = new Sensors().ReadZoomDevice(deviceId, applicationId);
            if (dt != null) {
                for (int i = 0; i < dt.Rows.Count; i++) {
                    string separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // Normalises the stored text to the current culture, because Convert.ToDecimal
                    // parses with that culture: "1,5" becomes "1.5" and then, where the separator
                    // is a comma, "1,5" again, giving 1.5 either way. Text that still won't parse
                    // throws, and the catch below replaces Heading while cards already built for
                    // earlier rows stay on the page.
                    decimal filter = Convert.ToDecimal(dt.Rows[i]["Filter"].ToString().Replace(",", ".").Replace(".", separator));
                    // Looked up with one extra call per row; the card never shows it, but Run
                    // substitutes it for @Pin.
                    string pinDescription = new FilPin().ReadDescription(dt.Rows[i]["Pin"].ToString(), applicationId);
                    // i is the row's position in the table, which CreateGridItems turns into a
                    // grid cell.
                    CreateGridItems(i,
                        dt.Rows[i]["id"].ToString(),
                        dt.Rows[i]["Description"].ToString(),
                        dt.Rows[i]["Controller"].ToString(),
                        dt.Rows[i]["Comments"].ToString(),
                        dt.Rows[i]["Alarm"].ToString(),
                        dt.Rows[i]["Pin"].ToString(), Convert.ToDouble(filter),
                        pinDescription);
                }
            } else Heading.Text = "Error on Reading Data !!";
        } catch (Exception) {
            // Any failure while reading or building lands here, so the page shows the error in
            // place of the device heading.
            Heading.Text = "Error on Reading Data !!";
        }
    }
    /// <summary>
    /// Builds one card for a table row and places it in the cell derived from i, with the
    /// caption/value fields, the alarm editor and the two action buttons.
    /// </summary>
    private void CreateGridItems(int i,
                String id,
                String description,
                String controller,
                String comments,
                String alarm,
                String pin,
                Double filter,
                String pinDescription) {

        /*-------------------------------------------------
          Add RowDefinition
        --------------------------------------------------*/
        if (i % 2 == 0)
            myGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(510) });

        /*-------------------------------------------------
          Control variables for columns/rows
        --------------------------------------------------*/
        // Cards fill two columns left to right. For example, index 5 goes to column 1, row 2.
        int column = i % 2;
        // Only even indices add a 510-unit row, so each pair of cards shares one: index 0 creates
        // row 0, index 1 reuses it, index 2 creates row 1.
        int row = i / 2;

        /*-------------------------------------------------
          Rounded Rectangle at the Grid Background
        --------------------------------------------------*/
        RoundRectangle roundRectangle = new RoundRectangle();
        // Gives the card's background border its rounded corners.
        roundRectangle.CornerRadius = 5;

        /*-------------------------------------------------
        | Add Feture's Border to the Grid, setting Shadow, |
        | Background Color and radius to these borders     |
        --------------------------------------------------*/
        myGrid.Add(new Border {
            Background = Brush.WhiteSmoke,
            Stroke = Brush.Transparent,
            StrokeThickness = 1,
            StrokeShape = roundRectangle,
            Margin = new Thickness(10, 10, 10, 10),
            Shadow = new Shadow {
                Brush = Brush.LightGray,
                Offset = new Point(20, 20),
                Radius = 20,
                Opacity = 0.8f
            }
        }, column, row);

        /*-----------------------------------------------
          Add Feature's GRID (separated by columns/rows)
        ------------------------------------------------*/
        Grid grElement = new Grid {
            Margin = new Thickness(20, 20, 20, 20)
        };
        // The inner grid's 20-unit margins leave 510 − 40 = 470 units of height, exactly the four
        // 55-unit field rows plus the 250-unit alarm row.
        grElement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
        grElement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
        grElement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
        grElement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55) });
        grElement.RowDefinitions.Add(new RowDefinition { Height = new GridLength(250) });
        // The 150-unit left column holds the captions; values and editors stretch over the rest.
        grElement.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(150)));
        grElement.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });


        grElement.Add(new Label {
            Text = "ID:",
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        }, 0, 0);
        grElement.Add(new Label {
            Text = id,
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        }, 1, 0);


        grElement.Add(new Label {
            Text = "Description:",
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        }, 0, 1);
        grElement.Add(new Label {
            Text = description,
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        }, 1, 1);


        grElement.Add(new Label {
            Text = "Comments:",
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 15, 5, 5)
        }, 0, 2);
        // Comments, Filter and Alarm are kept in locals instead of being added inline because the
        // button handlers read their Text when clicked.
        Editor Comments = new Editor {
            Text = comments,
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        };
        grElement.Add(Comments, 1, 2);


        grElement.Add(new Label {
            Text = "Filter:",
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 15, 5, 5)
        }, 0, 3);
        // Shows the parsed number formatted in the current culture, not the stored text; Update
        // later sends whatever text this editor holds, without parsing it.
        Editor Filter = new Editor {
            Text = filter.ToString(),
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        };
        grElement.Add(Filter, 1, 3);


        grElement.Add(new Label {
            Text = "Alarm:",
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 15, 5, 5)
        }, 0, 4);
        // Sits in the 250-unit row and holds the script that Run sends for execution.
        Editor Alarm = new Editor {
            Text = alarm,
            HeightRequest = Double.NaN,
            WidthRequest = Double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba(0, 0, 0, 0),
            TextColor = Color.FromRgb(0, 0, 0),
            Margin = new Thickness(5, 5, 5, 5)
        };
        grElement.Add(Alarm, 1, 4);

        // Add Grid (element GRID) to to myGrid with column/row remannent / division as calculated above ....
        myGrid.Add(grElement, column, row);



        /*-----------------------------------------------
            Button to run message Alarm (script code)
        ------------------------------------------------*/
        Button button = new Button {
            Text = "Run",
            WidthRequest = 85,
            HeightRequest = 40,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(20, 0, 0, 75),
            BorderWidth = 0
        };
        // The closures capture the editors, so a click sends the text as it is now edited, not the
        // values loaded from the table.
        button.Clicked += (sender, args) => {
            Run(Alarm.Text, applicationId, controller, pinDescription);
        };

        // Border, card grid and both buttons share one cell and are layered in the order added, so
        // the buttons draw on top. Aligned to the cell's bottom-left with bottom margins 75 and
        // 25, Run spans 395–435 and Update 445–485 of the 510-unit row, both inside the card's
        // alarm row (240–490) and its 150-unit caption column.
        myGrid.Add(button, column, row);

        /*-----------------------------------------------
            Button to run Update Data
        ------------------------------------------------*/
        Button buttonUpdate = new Button {
            Text = "Update",
            WidthRequest = 85,
            HeightRequest = 40,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(20, 0, 0, 25),
            BorderWidth = 0
        };
        buttonUpdate.Clicked += (sender, args) => {
            // The id comes from the row loaded for this card and identifies the record that gets
            // written.
            Update(id, Comments.Text, Filter.Text, Alarm.Text);
        };

        myGrid.Add(buttonUpdate, column, row);
    }

    /*-----------------------------------------------
     Button to run Update Data
  ------------------------------------------------*/
    async private void Update(string id, string comments, string filter, string alarm) {
        // Nothing is saved unless the user picks Yes; the page is not reloaded afterwards, so the
        // editors keep the edited text.
        var result = await DisplayAlert("Alert !", "Update the data ? !!", "Yes", "No");

        if (result) {
            new Sensors().Update(applicationId, id, comments, filter, alarm);
        }
    }
    /// <summary>
    /// Pin here receives the pin description looked up in GetData, not the raw pin value.
    /// </summary>
    async private void Run(string Code, string Application, string Controller, string Pin) {
        var result = await DisplayAlert("Alert !", "Run Alarm Code ? !!", "Yes", "No");

        if (result) {
            //Char encoding for < and & symbols 
            Code = Code.Replace("<", "~");
            Code = Code.Replace("&", "`");
            // Encoding runs before the placeholders are filled, so characters inside the
            // substituted values are sent as they are. For example "a<b/c" becomes "a~b~`c".
            Code = Code.Replace("/", "~`");
            Code = Code.Replace("@Application", Application);
            Code = Code.Replace("@Controller", Controller);
            Code = Code.Replace("@Pin", Pin);

            // The string returned by Execute becomes the message of the second alert.
            await DisplayAlert("Code Executed !", new Code().Execute(Code), "OK");
        }
    }
}
