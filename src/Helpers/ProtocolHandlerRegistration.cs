/*
 * Registers a uonewdawn: URL scheme for the current user under Software\Classes. Opening such a
 * link then starts this assembly with the link as its single argument. The key gets a URL Protocol
 * marker, an icon and an open command. Errors only go to the console, so no exception leaves this
 * method.
 */
using Microsoft.Win32;
using System;
using System.Reflection;

namespace VellaTra.Helpers
{
    public static class ProtocolHandlerRegistration
    {
        public static void RegisterCustomProtocol()
        {
            try
            {
                // Set the protocol name (the scheme)
                string protocolName = "uonewdawn"; // This is what will be used in the URL like `uonewdawn:`

                // Create the registry key for the custom protocol
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + protocolName))
                {
                    if (key == null)
                    {
                        Console.WriteLine("Failed to access registry for protocol registration.");
                    }

                    key.SetValue("", "URL:UONewDawn Protocol");
                    key.SetValue("URL Protocol", "");

                    using (RegistryKey iconKey = key.CreateSubKey("DefaultIcon"))
                    {
                        // The ",1" suffix selects the icon at index 1 in the executable's
                        // resources.
                        iconKey?.SetValue("", Assembly.GetExecutingAssembly().Location + ",1");
                    }

                    using (RegistryKey commandKey = key.CreateSubKey(@"shell\open\command"))
                    {
                        // %1 is quoted so that a link containing spaces arrives as one argument.
                        commandKey?.SetValue("", "\"" + Assembly.GetExecutingAssembly().Location + "\" \"%1\"");
                    }
                }

                Console.WriteLine("Custom protocol registered successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error registering custom protocol: " + ex.Message);
            }
        }
    }
}
