/*
 * Shows a settings dialog whose lists come from fixed option sets and whose selections are read
 * from and written back to Application.Current.Properties. The constructor fills each list, then
 * preselects the stored value under the matching key when one exists. On OK the dialog hides,
 * stops the main window's timer, copies every non-null selection back into the same keys, sets
 * IsRefresh and calls the main window's ApplySettings.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace norvivia
{
    public partial class Settings
    {
        public Settings()
        {
            InitializeComponent();
            // The adapter list holds exactly one entry, the stored AdapterName; if that property
            // is missing or not a string, the single entry is null.
            AdapterList = new ObservableCollection<string> { Application.Current.Properties["AdapterName"] as string };

            adptList.ItemsSource = AdapterList;
            // Index 0 always exists because the collection was just built with one element.
            adptList.SelectedItem = AdapterList[0];

            displyUnitList.ItemsSource = GetDisplayUnit();
            if (Application.Current.Properties["DisplayUnit"] != null)
            {
                // The stored text must equal one of the options, such as "dBm" or "Percent", to
                // match an item in the list.
                displyUnitList.SelectedItem = Application.Current.Properties["DisplayUnit"].ToString();
            }

            sweepList.ItemsSource = GetSweepUnit();
            if (Application.Current.Properties["SweepType"] != null)
            {
                sweepList.SelectedItem = Application.Current.Properties["SweepType"].ToString();
            }

            soundList.ItemsSource = GetSoundList();
            if (Application.Current.Properties["LocateSound"] != null)
            {
                soundList.SelectedItem = Application.Current.Properties["LocateSound"].ToString();
            }

            pollingList.ItemsSource = GetPollingList();
            if (Application.Current.Properties["PollingMethod"] != null)
            {
                // A stored value such as "10 seconds" must match one of the strings from
                // GetPollingList exactly.
                pollingList.SelectedItem = Application.Current.Properties["PollingMethod"].ToString();
            }
        }

        public ObservableCollection<string> AdapterList { get; set; }

        public ObservableCollection<string> DispUnitList { get; set; }

        public ObservableCollection<string> SweepList { get; set; }

        public ObservableCollection<string> SoundList { get; set; }

        public ObservableCollection<string> PollingList { get; set; }

        /// <summary>
        /// Method: Button_Click
        /// Create the Click event of the close button of Settings Tab ;
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private ObservableCollection<string> GetDisplayUnit()
        {
            return new ObservableCollection<string>
            {
                "dBm",
                "Percent"
            };
        }

        private ObservableCollection<string> GetRssUnit()
        {
            return new ObservableCollection<string>
            {
                "Accurate",
                "Classic"
            };
        }
        
        private ObservableCollection<string> GetSweepUnit()
        {
            return new ObservableCollection<string>
            {
                "None",
                "Radar",
                "Sonar"
            };
        }
        
        private ObservableCollection<string> GetSoundList()
        {
            return new ObservableCollection<string>
            {
                "On",
                "Off"
            };
        }

        private ObservableCollection<string> GetPollingList()
        {
            // Options are display strings with the unit in the text, so whatever reads
            // PollingMethod receives text such as "30 seconds", not a number.
            return new ObservableCollection<string>
            {
                "1 second",
                "2 seconds",
                "3 seconds",
                "4 seconds",
                "5 seconds",
                "10 seconds",
                "30 seconds"
            };
        }
        
        private void Ok_Button_Click_1(object sender, RoutedEventArgs e)
        {
            //to close the Setting Tab
            this.Hide();
            //to get the current data of the polling method and display unit
            var pollingMethod = Application.Current.Properties["PollingMethod"].ToString();
            // Both reads happen before the properties are overwritten below, so ApplySettings
            // receives the previous polling and display values; ToString throws if either property
            // was never set.
            var displayUnit = Application.Current.Properties["DisplayUnit"].ToString();
            var mainWindow = (MainWindow)Application.Current.MainWindow;

            //Stop the timer when the OK button is clicked
            mainWindow.timer.Stop();

            //set the variables of the SettingsTab to the application properties when the OK button is clicked
            if (adptList.SelectedItem != null)
            {
                // Each property is replaced only when its list has a selection, so an empty
                // selection keeps the earlier stored value.
                Application.Current.Properties["AdapterName"] = adptList.SelectedItem;
            }
            if (displyUnitList.SelectedItem != null)
            {
                Application.Current.Properties["DisplayUnit"] = displyUnitList.SelectedItem;
            }
            if (sweepList.SelectedItem != null)
            {
                Application.Current.Properties["SweepType"] = sweepList.SelectedItem;
            }
            if (soundList.SelectedItem != null)
            {
                Application.Current.Properties["LocateSound"] = soundList.SelectedItem;
            }
            if (pollingList.SelectedItem != null)
            {
                Application.Current.Properties["PollingMethod"] = pollingList.SelectedItem;
            }
            // Set on every OK, whether or not any selection changed.
            Application.Current.Properties["IsRefresh"] = true;
            // Runs after all properties are updated, so the new values are already in
            // Application.Current.Properties, alongside the old ones passed as arguments.
            mainWindow.ApplySettings(pollingMethod, displayUnit);
        }

    }
}
