using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using NETCONLib;
using Shell32;

namespace norvivia
{
    /// <summary>  This class controls access to the Windows network connections. </summary>
    /// <remarks>
    /// There are two mechanisms available to control access to the currently
    /// installed adapters. The first defines the structures and APIs needed to
    /// allow a programmer to enable or disable a network adapter via the public
    /// Net Connect API technique.
    /// The second mechanism processes the control panel folder that contains
    /// the various network devices. There verbs are obtained that allow for the
    /// selection of a particular network device with the ability to enable or
    /// disable the device via a COM call. This procedure will pop up a dialog
    /// to get confirmaton of the request from the user.
    /// </remarks>
    public class ControlCmd
    {
        /// <summary> This method toggles the state of the network adapter enabled.  </summary>
        /// <remarks>
        /// This function accepts a string that identifies the name of the network
        /// device under control. (You can retrieve a list of these strings via an
        /// enumeration in the SystemProperties.cs code)  The device name portion of
        /// the connection properties structure is used to compare the device name
        /// passed in with the list of names. 
        /// 
        /// This function works on adapters that are enabled (and connected) as well
        /// as those that are disabled (and disconnected). If the adapter is enabled
        /// we disable it and vice versa. The current state is pass back to the caller.
        /// </remarks>
        public static string toggleEnableState(string adapter_description)
        {
            // A null or empty name shows a message and returns an empty string without touching
            // any adapter.
            if (!String.IsNullOrEmpty(adapter_description))
            {
                // Update the list of connection definitions
                updateConnectionDefinitions();

                // The list is rebuilt just before this lookup, so the status read below reflects
                // the current connections. An unknown device name yields null, and the method then
                // returns an empty string.
                NetConDef netConDef = getConnectionForDevName(adapter_description);
                if (netConDef != null)
                {

                    // Both media-disconnected and connected count as enabled here. Every other
                    // status is treated as disabled and leads to a Connect attempt.
                    if (netConDef.props.Status == tagNETCON_STATUS.NCS_MEDIA_DISCONNECTED || netConDef.props.Status == tagNETCON_STATUS.NCS_CONNECTED)
                    {
                        // Nothing changes unless the user answers Yes. Declining falls through to
                        // the empty-string return.
                        if (DialogResult.Yes == MessageBox.Show("You are about to disable \n" + adapter_description + "\nIs this Ok?", "Info", MessageBoxButtons.YesNo))
                        {
                            netConDef.connection.Disconnect();
                            // The returned word names the action just requested, not a state read
                            // back from the adapter.
                            return "Disable";
                        }
                    }
                    else
                    {
                        if (DialogResult.Yes == MessageBox.Show("You are about to enable \n" + adapter_description + "\nIs this Ok?", "Info", MessageBoxButtons.YesNo))
                        {
                            netConDef.connection.Connect();
                            return "Enable";
                        }
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No Adapters avaialble");
                return "";
            }
            // Reached when the device is not found or the user declines.
            return "";
        }


        /// <summary> This method toggles the state of the network adapter with verb activation. </summary>
        /// <remarks>
        /// This function accepts a string that identifies the name of the network
        /// device under control. (You can retrieve a list of these strings via an
        /// enumeration in the SystemProperties.cs code)  The device name portion of
        /// the connection properties structure is used to compare the device name
        /// passed in with the list of names. 
        /// 
        /// This function works on adapters that are enabled (and connected) as well
        /// as those that are disabled (and disconnected). If the adapter is enabled
        /// we disable it and vice versa.
        /// </remarks>
        public static void toggleEnableStateVerb(string adapter_description)
        {
            // Update the list of connection definitions
            updateConnectionDefinitions();

            NetConDef netConDef = getConnectionForDevName(adapter_description);
            if (netConDef != null)
            {
                // As in toggleEnableState, both media-disconnected and connected count as enabled,
                // and every other status is offered Enable.
                if (netConDef.props.Status != tagNETCON_STATUS.NCS_MEDIA_DISCONNECTED && netConDef.props.Status != tagNETCON_STATUS.NCS_CONNECTED)
                {

                    if (DialogResult.Yes == MessageBox.Show("You are about to enable \n" + adapter_description + "\nIs this Ok?", "Info", MessageBoxButtons.YesNo))
                    {
                        // The verb text must match the shell's menu name exactly, ampersand
                        // accelerator included. The result of executeVerb is ignored.
                        executeVerb(adapter_description, "En&able");
                        return;
                    }
                }
                else
                {
                    if (DialogResult.Yes == MessageBox.Show("You are about to disable \n" + adapter_description + "\nIs this Ok?", "Info", MessageBoxButtons.YesNo))
                    {
                        executeVerb(adapter_description, "Disa&ble");
                    }
                }
            }

        }
        /// <summary> This method executes an action with network adapter connection to control. </summary>
        /// <remarks>
        /// This function accepts a string that identifies the name of the network
        /// device under control. (You can retrieve a list of these strings via an
        /// enumeration in the SystemProperties.cs code)  The device name portion of
        /// the connection properties structure is used to compare the device name
        /// passed in with the list of names. 
        /// 
        /// The connection is looked up in the Network Connections folder of the
        /// control panel and the verb with the given name is invoked on it.
        /// Returns true when the verb was found and invoked.
        /// </remarks>
        public static bool executeVerb(string name, string targetVerb)
        {
            // Update the list of connection definitions
            updateConnectionDefinitions();

            // Connection definitions are refreshed first because matching a folder item to a
            // device below goes through them.
            Shell32.Shell shellObj = null;
            Type shellType;
            shellType = Marshal.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"));
            shellObj = (Shell32.Shell)Activator.CreateInstance(shellType);

            // Create the command object for passing commands to Explorer
            Folder folder = shellObj.NameSpace(ShellSpecialFolderConstants.ssfCONTROLS);

            // Find Network connections folder
            Folder folder2 = null;
            // The Network Connections folder is found by exact display name among the Control
            // Panel items. If none matches, the method returns false.
            foreach (FolderItem FI in folder.Items())
            {
                if (FI.Name == "Network Connections")
                {
                    folder2 = FI.GetFolder as Folder;
                    break;
                }
            }

            if (folder2 == null)
                return false;

            // Find network connection for this name
            FolderItem fi = null;
            foreach (FolderItem fitem in folder2.Items())
            {
                // Shell items are matched by connection name, and then the argument is compared
                // with the device name. So name must be a device name, not the connection name
                // shown in the folder.
                NetConDef nfounditem = getConnectionForName(fitem.Name);
                if (nfounditem != null && nfounditem.props.DeviceName == name)
                {
                    fi = fitem;
                    break;
                }

            }

            if (fi == null)
                return false;

            // Find a verb with the right name
            foreach (FolderItemVerb v in fi.Verbs())
            {
                // Only the first verb with exactly this name is invoked. True means the verb was
                // invoked, not that the adapter changed state.
                if (v.Name == targetVerb)
                {
                    // Invoke the verb
                    v.DoIt();
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Locates a connection identified by the device name passed in and returns definition.
        /// </summary>
        private static NetConDef getConnectionForDevName(string name)
        {
            // The first definition with a matching device name wins, and null is returned when
            // none matches. This reads the list as last filled.
            foreach (NetConDef netConDef in connection_defs)
            {
                if (netConDef.props.DeviceName == name)
                    return netConDef;
            }
            return null;
        }

        /// <summary>
        /// This function enumerates the adapter connections and updates the network
        /// connection structure.
        /// </summary>
        private static void updateConnectionDefinitions()
        {
            // Clear out previously saved CND's
            connection_defs.Clear();

            // Create object of Network Sharing Manger, see
            // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/netmg/netmg/getting_network_configuration.asp

            NetSharingManager NSharingManager;
            // Clearing the list first means adapters removed since the last refresh cannot be
            // matched.
            Type connectionType = Marshal.GetTypeFromCLSID(new Guid("5C63C1AD-3956-4FF8-8486-40034758315B"));
            NSharingManager = (NetSharingManager)Activator.CreateInstance(connectionType);

            // Create object of IEnumNetConnection 

            System.Collections.IEnumerator conEnumerator;
            conEnumerator = NSharingManager.EnumEveryConnection.GetEnumerator();

            while (conEnumerator.MoveNext())
            {
                // Create object of network connection
                INetConnection connection;
                connection = (INetConnection)conEnumerator.Current;

                // Get network connection properties
                INetConnectionProps connectionProperties;
                connectionProperties = NSharingManager[connection];

                // Each connection is stored with its properties object, so later lookups by
                // DeviceName or Name find both.
                connection_defs.Add(new NetConDef(connection, connectionProperties));
            }
        }


        /// <summary>
        /// Looks a connection up by its Name, the text the Network Connections folder shows, rather
        /// than by DeviceName. The first match wins, and null is returned when none matches.
        /// </summary>
        private static NetConDef getConnectionForName(string name)
        {
            foreach (NetConDef netConDef in connection_defs)
            {
                if (netConDef.props.Name == name)
                    return netConDef;
            }
            return null;
        }
        /// <summary>
        /// A network control command (CND) list container
        /// </summary>
        private class NetConDef
        {
            /// <summary>
            /// Pairs a connection with its properties; both references are kept as given.
            /// </summary>
            public NetConDef(INetConnection connection, INetConnectionProps props)
            {
                this.connection = connection;
                this.props = props;
            }
            public INetConnection connection;
            public INetConnectionProps props;
        }

        /// <summary>
        /// Private members
        /// </summary>
        private static List<NetConDef> connection_defs = new List<NetConDef>();

    }

}
