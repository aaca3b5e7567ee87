/*
 * Lets a user edit the names stored for a filter wheel. Picking a wheel ID in the grid's first
 * combo box rebuilds rows of label and text box pairs from the wheel's stored names. Save or Reset
 * then writes back through the wheel object and closes the window. The wheel ID is read from that
 * combo box at each step, so it needs a selection first.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Jalrobex;
using Jalrobex.FW;
using System.Linq;
using System.Threading.Tasks;
using System;
using ASCOM.Common;
using FilterWheelManager;
using ASCOM.Common.DeviceInterfaces;
using System.Collections.Generic;

namespace Jalrobex.FW
{
    public partial class FilterWheelSettings : Window
    {

        internal FilterWheelManager.IFilterWheelExtensions FilterWheel { get; private set; }



        /// <summary>
        /// Each key contains "Name", which is how LoadNames finds generated controls to clear them;
        /// SaveOnClick tells the wheel name box from filter boxes by key.
        /// </summary>
        private const string WheelNameKey = "WheelName";
        private const string FilterNameKey = "FilterName";
        private const string LabelKey = "LabelName";

        public FilterWheelSettings()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the first character of the text of the first ComboBox's selected item, so an
        /// item whose text starts with B gives 'B'.
        /// </summary>
        private char WheelID => ((this.WheelSettings.Children.First(o => o is ComboBox) as ComboBox).SelectedItem.ToString()).First();


        public FilterWheelSettings(FilterWheelManager.IFilterWheelExtensions wheel)
        {
            this.InitializeComponent();
            FilterWheel = wheel;
            // Set before InitWheelData runs, so the device is connected for whatever that call
            // does.
            FilterWheel.Connected = true;

            InitWheelData();

        }

        void WheelIDCB_SelectionChanged(object sender, Avalonia.Controls.SelectionChangedEventArgs e)
        {
            LoadNames();
        }

        private void LoadNames()
        {
            // Removes, last first, every child whose name contains "Name", covering all three
            // keys, so rows from an earlier selection go while other named controls stay.
            while (WheelSettings.Children.Any(c => c.Name?.Contains("Name") ?? false))
            {
                WheelSettings.Children.Remove(WheelSettings.Children.Last(c => c.Name?.Contains("Name") ?? false));
            }

            Label wheelNameLabel = new Label { Content = "Wheel Name" };
            wheelNameLabel.SetValue(Grid.RowProperty, 1);
            wheelNameLabel.SetValue(Grid.ColumnProperty, 0);
            wheelNameLabel.Name = LabelKey;
            TextBox wheelName = new TextBox { MaxLength = 8, Text = FilterWheel.GetWheelName(WheelID) };
            wheelName.SetValue(Grid.RowProperty, 1);
            wheelName.SetValue(Grid.ColumnProperty, 1);
            wheelName.Name = WheelNameKey;
            WheelSettings.Children.Add(wheelNameLabel);
            WheelSettings.Children.Add(wheelName);


            Label txt;

            // Row 1 holds the wheel name, so filter rows start at 2; the label shows index - 1,
            // giving the first name row 2 and "Filter 1 Name:".
            int index = 2;
            foreach (string name in FilterWheel.GetFilterNames(WheelID))
            {
                txt = new Label
                {
                    Content = $"Filter {index - 1} Name:"
                };
                txt.SetValue(Grid.RowProperty, index);
                txt.SetValue(Grid.ColumnProperty, 0);
                txt.Name = LabelKey;

                TextBox textBox = new TextBox
                {
                    MaxLength = 8,
                    Text = name,
                };
                textBox.SetValue(Grid.RowProperty, index);
                textBox.SetValue(Grid.ColumnProperty, 1);
                textBox.Name = FilterNameKey;

                // Links the label to its box so the label's access key focuses that box.
                txt.Target = textBox;


                WheelSettings.Children.Add(txt);
                WheelSettings.Children.Add(textBox);
                index++;

            }


        }

        void ResetNames(object sender, RoutedEventArgs e)
        {

            try
            {


                // Waiting blocks the window until the reset ends; a failure arrives wrapped in an
                // AggregateException, whose message the catch shows.
                Task.Run(async () =>
                {
                    FilterWheel.ResetNames();


                }).Wait();

                MessageBox.Show("Reset", "Names reset");
                // Closes only on success; on failure the window stays open.
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Reseting", ex.Message);
                Logging.Log.LogError(ex.Message);
            }

        }

        private void SaveOnClick(object sender, RoutedEventArgs e)
        {


            try
            {
                // Fallback name, kept if the grid holds no wheel name box.
                var WheelName = $"Wheel {WheelID}";



                var Names = new Dictionary<int, string>();
                // j counts filter boxes in child order, the order LoadNames added them, so key 0
                // is filter 1.
                int j = 0;

                foreach (var c in WheelSettings.Children)
                {
                    if (c is TextBox)
                    {
                        if (c.Name == FilterNameKey)
                        {
                            var textBox = c as TextBox;
                            if (textBox != null) { Names.Add(j, textBox.Text.ToString()); }
                            j++;
                        }
                        else if (c.Name == WheelNameKey)
                        {
                            var textBox = c as TextBox;
                            if (textBox != null) { WheelName = textBox.Text; }
                        }

                    }

                }



                // The stored names of the chosen wheel ID, which may differ from the wheel in place.
                var FilterNames = FilterWheel.GetFilterNames(WheelID).ToArray();

                // E.g. stored Red, Green against boxes Red, Blue: key 0 matches, key 1 differs, so
                // both names are saved.
                foreach (KeyValuePair<int, string> kvp in Names)
                {
                    // Any single difference saves the whole set once and stops checking.
                    if (FilterNames[kvp.Key] != Names[kvp.Key])
                    {

                        Task.Run(async () =>
                        {
                            FilterWheel.SaveFilterNames(WheelID, Names);

                        }).Wait();

                        break;
                    }
                }

                // Saved every time, whether changed or not.
                FilterWheel.SaveWheelName(WheelID, WheelName);

                MessageBox.Show("Saved", "Settings Saved");
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Saving", ex.Message);
                Logging.Log.LogError(ex.Message);
            }


        }


        /// <summary>
        /// Loads the XAML unless told not to, then binds the three named controls; they stay null
        /// until this runs.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
            SerialNumber = this.FindControl<Label>("SerialNumber");
            FirmwareVersion = this.FindControl<Label>("FirmwareVersion");
            WheelSettings = this.FindControl<Grid>("WheelSettings");
        }

        internal Label SerialNumber;
        internal Label FirmwareVersion;
        internal Grid WheelSettings;
    }
}
