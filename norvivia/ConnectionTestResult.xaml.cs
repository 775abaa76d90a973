using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows;
using norvivia.Model;

namespace norvivia
{
    public partial class Connectiontestresult
    {
        /// <summary>
        /// The counters are fields that are reset at the start of each test, so no state carries
        /// over between the four rows.
        /// </summary>
        private string dnsAddress;
        private string gateWayAddress;
        private int pass;
        private int fail;
        private int time;
        private int avgLatency;
        private Ping ping;
        private PingReply pingReply;
        private string address = string.Empty;
        private string result = string.Empty;
        private string bgColor = string.Empty;
        private string testName = string.Empty;
        private string foregroundColor = string.Empty;
        private string googleIp = string.Empty;

        public Connectiontestresult()
        {
            InitializeComponent();
            ConnectionResult();
        }

        /// <summary>
        /// Create the Click event of the close button of the Connection Test Result Panel ;
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Create a method that manages the data showing in the Connection Test Result Panel ;
        /// </summary>
        private void ConnectionResult()
        {
            try
            {
                //if the device currently operates correctly, show all the boxes and hide the NetFailureLabel
                ConnectionTitle.Visibility = Visibility.Visible;
                ConnectionClose.Visibility = Visibility.Visible;
                connectionTestResultList.Visibility = Visibility.Visible;
                NetFailureLabel.Visibility = Visibility.Hidden;

                var list = new List<ConnectionTest>();
                //set DnsAddress in Application properties to dnsAddress varible
                if (Application.Current.Properties["DnsAddress"] != null)
                {
                    dnsAddress = Application.Current.Properties["DnsAddress"].ToString();
                }

                //set GatewayAddress in Application properties to gateWayAddress variable
                if (Application.Current.Properties["GateWayAddress"] != null)
                {
                    gateWayAddress = Application.Current.Properties["GateWayAddress"].ToString();
                }

                //loop through 4 times through the list 
                for (int id = 0; id < 4; id++)
                {
                    ping = new Ping();
                    pass = 0;
                    fail = 0;
                    time = 0;
                    avgLatency = 0;

                    switch (id)
                    {
                        case 0:
                            // The order matters. Test 3 pings googleIp, which is set only by the
                            // reply in test 2. If test 2 gets no reply, test 3 has no address
                            // and fails.
                            address = dnsAddress;
                            testName = NorviviaLocalResource.connectionTest1;
                            break;
                        case 1:
                            address = gateWayAddress;
                            testName = NorviviaLocalResource.connectionTest2;
                            break;
                        case 2:
                            address = "www.google.com";
                            testName = NorviviaLocalResource.connectionTest3;
                            break;
                        default:
                            address = googleIp;
                            testName = NorviviaLocalResource.connectionTest4;
                            break;
                    }

                    //if the id associated with www.google.com which is two
                    if (address == "www.google.com")
                    {
                        // This site is pinged once, and its result and colors come only from the
                        // reply status. Because pass, fail and avgLatency stay 0, none of the
                        // grading branches below match. Only a successful reply gives its address.
                        pingReply = ping.Send(address);
                        if (pingReply != null)
                        {
                            result = pingReply.Status == IPStatus.Success
                                ? "Pass"
                                : "Fail";
                            bgColor = result == "Pass" ? "Green" : "Red";
                            foregroundColor = "White";
                            if (result == "Pass")
                            {
                                googleIp = pingReply.Address.ToString();
                            }
                        }
                    }
                    //if the id associated with other number except for 2
                    else if (!string.IsNullOrEmpty(address))
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            // Only the first ping uses a 1000 ms timeout and a 32-byte buffer. The
                            // four later sends use the Ping defaults. Each reply is graded and its
                            // latency added.
                            pingReply = i == 0 ? ping.Send(address, 1000, new byte[32], new PingOptions()) : ping.Send(address);
                            if (pingReply.Status != IPStatus.Success)
                            {
                                fail++;
                            }
                            else if (pingReply.Status == IPStatus.Success)
                            {
                                pass++;
                            }
                            time += (int)pingReply.RoundtripTime;
                        }
                        // This is integer division. For example, round trips adding up to 523 ms
                        // give 104, which is a Warning even if all five replies succeed.
                        avgLatency = time / 5;
                    }
                    // With no address to ping, none of the five pings succeeds.
                    else
                    {
                        fail = 5;
                    }
                    //when all pings succeed, the result showing "Pass" in the column and the green colored background 
                    if (pass == 5 && avgLatency <= 100)
                    {
                        result = "Pass";
                        bgColor = "Green";
                        foregroundColor = "White";
                    }
                    //when all pings fail, the result showing "Fail" in the column and the red colored background
                    else if (fail == 5)
                    {
                        result = "Fail";
                        bgColor = "Red";
                        foregroundColor = "White";
                    }
                    //when some pings are passed or average lantency takes more than 100ms, the result showing "Warning" in the column 
                    //and the yellow colored background
                    else if (pass >= 1 || avgLatency > 100)
                    {
                        result = "Warning";
                        bgColor = "Yellow";
                        foregroundColor = "Black";
                    }

                    //the column of addresses will be the hyper-link when the id is 2
                    if (address != "www.google.com")
                    {
                        list.Add(new ConnectionTest()
                        {
                            Test = testName,
                            Address = address,
                            Summary = string.Format("Ping: {0} of 5, {1} msec latency", pass, avgLatency),
                            Result = result,
                            BgColor = bgColor,
                            FgColor = foregroundColor,
                            IsLink = false
                        });
                    }
                    else
                    {
                        // Only the site row is marked as a link, and its summary shows the
                        // resolved IP instead of ping counts.
                        list.Add(new ConnectionTest()
                        {
                            Test = testName,
                            Address = address,
                            Summary = string.Format("IP Address: {0}", googleIp),
                            Result = result,
                            BgColor = bgColor,
                            FgColor = foregroundColor,
                            IsLink = true
                        });
                    }
                    ping.Dispose();
                }
                connectionTestResultList.ItemsSource = list;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[ERROR] {0}: {1}", DateTime.Now, ex);
                //hide all boxes and make the NetFailureLabel appear
                ConnectionTitle.Visibility = Visibility.Hidden;
                ConnectionClose.Visibility = Visibility.Hidden;
                connectionTestResultList.Visibility = Visibility.Hidden;
                NetFailureLabel.Visibility = Visibility.Visible;
                // Clearing the source keeps no partial rows behind the failure label.
                connectionTestResultList.ItemsSource = null;
            }
        }
    }
}
