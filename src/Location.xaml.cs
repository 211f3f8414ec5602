/*
 * Reads the device position, shows latitude, longitude and altitude as text, and points the web
 * view at a map search for that point; construction and the button both run this refresh.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace jalsaVio;

public partial class Location : ContentPage
{
    public Location()
    {
        InitializeComponent();
        GetLocation();
    }

    public async void GetLocation()
    {
        (double lt, double lg, double alt) = await new BusinessObjects.AlphaFramework().GetLocation();

        // Commas become dots so a culture writing 12,5 still yields a valid map query.
        lat.Text = lt.ToString().Replace(",", ".");
        lng.Text = lg.ToString().Replace(",", ".");
        this.alt.Text = alt.ToString().Replace(",", ".");

        string mapUrl = ("https://www.google.com/maps/search/?api=1&ll=@lat,@lng&query=@lat,@lng").Replace("@lat", lat.Text).Replace("@lng", lng.Text);
        WV.Source = mapUrl;
        WV.HeightRequest = 400;
        WV.Margin = 20;
    }


    private void GetLocation_Clicked(object sender, EventArgs e)
    {
        GetLocation();
    }
}
