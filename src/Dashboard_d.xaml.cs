/*
 * Builds a two-column tile dashboard from the rows returned by ZoomURL.ReadZoom, one tile per row
 * with an icon, a caption button and a remove button. The grid is cleared and rebuilt in full when
 * the page is constructed, after a confirmed delete, and whenever a "ReloadData" message arrives.
 * Tapping a tile saves that row's URL through IoTDashboard or IoTBlock, chosen by its Type, and
 * then pushes the matching page.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace jalsaVio;

public partial class Dashboard_d : ContentPage
{

    public Dashboard_d()
    {

        this.InitializeComponent();

        // Any sender that publishes "ReloadData" triggers a full rebuild of the grid.
        MessagingCenter.Subscribe<Object>(this, "ReloadData", (sender) =>
        {
            CreateData();

        });


        CreateData();

    }


    private void CreateData()
    {

        BusinessObjects.BO.ZoomURL dashboard = new BusinessObjects.BO.ZoomURL ();

        System.Data.DataTable dashboards = dashboard.ReadZoom();



        // Children, rows and columns are all cleared first so that a rebuild does not stack new
        // tiles on top of old ones.
        myGrid.Clear();
        myGrid.RowDefinitions.Clear();
        myGrid.ColumnDefinitions.Clear();

        myGrid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition(Microsoft.Maui.GridLength.Star));
        myGrid.ColumnDefinitions.Add(new Microsoft.Maui.Controls.ColumnDefinition(Microsoft.Maui.GridLength.Star));


        // The loop index is both the tile's grid position and the index that the remove button
        // later passes to Delete.
        for (int loop = 0; loop < dashboards.Rows.Count; loop++)
        {


            // The table must contain the Description, Type and URL columns, or the lookup throws.
            CreateGridItems(loop, dashboards.Rows[loop]["Description"].ToString(), dashboards.Rows[loop]["Type"].ToString(), dashboards.Rows[loop]["URL"].ToString());

        }

    }


    private void CreateGridItems(int i,string txt,string type,string url)
    {

        // One row of height 120 is added per pair of items, as two items share a row.
        if (i % 2 == 0)
            myGrid.AddRowDefinition(new Microsoft.Maui.Controls.RowDefinition() { Height = 120 });

        // For example, i = 5 gives column 1 and row 2, and that row was added when i was 4.
        int columnIndex = i % 2;
        int rowIndex = i / 2;

        RoundRectangle rectangle = new RoundRectangle()
        {
            CornerRadius = new CornerRadius(5)
        };



        // The border, image, tile button and remove button share one cell and stack in the order
        // they are added, so the remove button ends up on top.
        myGrid.Add(new Border
        {

            Background = Brush.WhiteSmoke,
            Stroke = Brush.Transparent,
            StrokeThickness = 1,
            StrokeShape = rectangle ,
            Margin = new Thickness(10, 10, 10, 10),
            Shadow = new Shadow
            {
                Brush = Brush.LightGray,
                Offset = new Point(20, 20),
                Radius = 20,
                Opacity = 0.8f
            }

        }, columnIndex, rowIndex);



        string img = "settings.png";

        Brush shadow = Brush.DarkGray;

        // Type "0" gets the cloud icon with a dark blue shadow; any other value keeps the settings
        // icon with a gray shadow.
        if (type=="0")
        {
            img = "cloud.png";
            shadow = Brush.DarkBlue;
        }

        myGrid.Add(new Image
        {
            
            Source = img,  
            WidthRequest = 50,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(20, 20, 20, 20),
            Shadow = new Shadow
            {
                Brush = shadow ,
                Offset = new Point(20, 20),
                Radius = 20,
                Opacity = 0.8f
            }
        }, columnIndex, rowIndex);


        // NaN size requests together with Fill options let this transparent button cover the whole
        // cell, so the entire tile can be tapped.
        Button tileButton = new()
        {

            
            FontSize = 18,
            Text = txt,
            HeightRequest = double.NaN,
            WidthRequest = double.NaN,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            BackgroundColor = Color.FromRgba( 0, 0, 0, 0) ,
            TextColor = Color.FromRgb(0, 0, 0),                     // Color for The Key Label
            Margin = new Thickness(20, 20, 20, 20),
            BorderWidth = 0

        };




        tileButton.Clicked += (sender, args) =>
        {
            RowClicked(txt, type, url);
        };

        myGrid.Add(tileButton, columnIndex, rowIndex);







        Button removeButton = new()
        {


            Text = "X",
            WidthRequest = 35 ,
            HeightRequest = 35,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            BackgroundColor = Color.FromRgb(245, 245, 245),                     // Color for The Key
            TextColor = Color.FromRgb(0, 0, 0),                     // Color for The Key Label
            Margin = new Thickness(5, 5, 5, 5),
            BorderWidth = 0

        };




        // The handler captures i, the tile's row position in the last table that was read.
        removeButton.Clicked += (sender, args) =>
        {
            Delete(i, txt);
        };

        myGrid.Add(removeButton, columnIndex, rowIndex);


    }


    private void AddButton_Clicked(object sender, EventArgs e)
    {

        // The call is not awaited, and the grid is not rebuilt here; the dashboard refreshes only
        // when a "ReloadData" message is published.
        Navigation.PushModalAsync(new AddNew());

    }

    private async void Delete(int index, String txt)
    {

        // The tile's text replaces the @i placeholder in the prompt.
        bool answer = await DisplayAlert("Alert !", "Delete the option ? (@i) !!".Replace("@i", txt), "Yes", "No");

        if (answer == true)
        {
            BusinessObjects.BO.ZoomURL dashboard = new BusinessObjects.BO.ZoomURL();



            // The index is a row position from the last read, not a stored key, so the grid is
            // rebuilt right after and the remaining tiles get fresh positions.
            dashboard.Delete(index);
            CreateData();

        }
    }

    private async void RowClicked(String txt, String type,String url)
    {

        // A Type other than "0" or "1" saves nothing and navigates nowhere.
        if (type.Equals("0"))
        {
            BusinessObjects.BO.IoTDashboard commonData = new BusinessObjects.BO.IoTDashboard();
            commonData.Save(url);

            await Navigation.PushAsync(new Dashboard_c());

            
        }

        if (type.Equals("1"))
        {

            BusinessObjects.BO.IoTBlock commonData = new BusinessObjects.BO.IoTBlock();
            commonData.Save(url);


            await Navigation.PushAsync(new Pair_d());
        }
    }

}
