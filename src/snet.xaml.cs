/*
 * Fills IPprefix with the device's address cut back to its last dot. On a confirmed button press
 * it runs AlphaFramework.ScanNetwork on that prefix in a background task and appends each result
 * to Message between start and end times.
 */
using System.Collections.Generic;
using System;
using Microsoft.Maui.Controls;

namespace jalsaVio;

public partial class snet : ContentPage
{
    public snet()
    {
        InitializeComponent();

        IPprefix.Text = GetDevicePrefixIp();
    }

    string GetDevicePrefixIp()
    {
        BusinessObjects.AlphaFramework fr = new BusinessObjects.AlphaFramework();
        string str = fr.GetIPAddress();

        if(str.Length > 0)
        {
            int c = str.Length - 1;
            for (int i = str.Length - 1; i > 4; i--)
            {
                if (str.Substring(i, 1).Equals("."))
                {
                    break;
                }
                c--;
            }

            str = str.Substring(0, c) + ".";
        }

        return str;
    }

    private async void GetDevices_Clicked(object sender, EventArgs e)
    {
        Message.Text = "Please Wait (maybe 1-2 minutes) !!";
        // Stays disabled until the scan ends or is declined, so a second scan cannot start
        // meanwhile.
        b_ip.IsEnabled = false;

        bool answer = await DisplayAlert("Information!", "After selection you will have to wait 1-2 minutes for scanning the network !", "Yes", "No");

        if (answer)
        {
            Message.Text = "Start Time: " + DateTime.Now.ToString(@"HH:mm:ss") + "\n";

            BusinessObjects.AlphaFramework fr = new BusinessObjects.AlphaFramework();
            // Task.Run keeps the blocking scan off the UI thread.
            List<string> scans = await Task.Run(() => fr.ScanNetwork(IPprefix.Text));

            foreach (string s in scans)
            {
                Message.Text += s + "\n";
            }

            Message.Text += "End Time: " + DateTime.Now.ToString(@"HH:mm:ss");
        }
        else
        {
            Message.Text = "";
        }

        b_ip.IsEnabled = true;
    }


    public List<string> ScanNetwork(string str, int s = 1, int e = 254)
    {
        List<string> ret = new List<string>();

        // Both ends are clamped to 1..254; if s exceeds e, nothing is probed and the list is
        // empty.
        if (s < 1) s = 1;
        if (e < 1) e = 1;
        if (s > 254) s = 254;
        if (e > 254) e = 254;

        BusinessObjects.AlphaFramework fr = new BusinessObjects.AlphaFramework();

        for (int i = s; i < e + 1; i++)
        {
            string check = str + i.ToString();
            string result = fr.HttpGet("http://" + check + "/command?e-iot=true");

            // Only this exact reply marks a host; hosts are probed one at a time, e inclusive.
            if (result.Equals("cmd=e-iot/true"))
            {
                ret.Add(check + " e-IoT.eu");
            }
        }

        return ret;
    }
}
