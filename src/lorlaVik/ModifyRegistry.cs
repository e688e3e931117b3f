using Microsoft.Win32;
using System;
using System.Windows.Forms;



namespace lorlaVik
{
    public class ModifyRegistry
    {
        /// <summary>
        /// private property to dissable error reporting
        /// </summary>
        private bool showError = true;
        /// <summary>
        /// public property to dissable error reporting
        /// </summary>
        public bool ShowError
        {
            get { return showError; }
            set { showError = value; }
        }

        /// <summary>
        /// private variable to hold this instance's subkey
        /// </summary>
        private string subKey;

        /// <summary>
        /// private variable to hold base RegistryKey 
        /// value (defaults to HKCU)
        /// </summary>
        private RegistryKey baseRegistryKey = Registry.CurrentUser;



        /// <summary>
        /// usual constructor
        /// </summary>
        /// <param name="sKey"></param>
        public ModifyRegistry(string sKey)
        {
            // A key without "SOFTWARE\" gets the add-in's own prefix under SOFTWARE. The check is
            // a case-insensitive substring match, so a key containing it anywhere is used as
            // given.
            if (sKey.ToUpper().Contains("SOFTWARE\\") == false )
                subKey = "SOFTWARE\\Velrirel\\ObjectARX\\" + sKey;
            else
                subKey = sKey;
        }

        /// <summary>
        /// allows other objects to assign their subkey
        /// </summary>
        public string SubKey
        {
            get { return subKey; }
            set { subKey = value; }
        }

        /// <summary>
        /// allow other objects to create for HKCU or HKU or simply use the default
        /// </summary>
        public RegistryKey BaseRegistryKey
        {
            get { return baseRegistryKey; }
            set { baseRegistryKey = value; }
        }

        /// <summary>
        /// reads the string value named KeyName (upper-cased) from this subkey;
        /// returns null if the subkey does not exist
        /// </summary>
        public string Read(string KeyName)
        {
           
            // OpenSubKey opens read-only and returns null for a missing subkey, and then Read
            // returns null.
            RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);

            if (rk == null) return null;
            try
            {
                // Value names are upper-cased as in Write. A missing value returns null. A value
                // that is not a string, such as a DWORD written from an int, fails the cast and
                // takes the error path.
                using (rk) return (string)rk.GetValue(KeyName.ToUpper());
            }

            catch (Exception e)
            {
                ShowErrorMessage(e, "Reading registry " + KeyName.ToUpper());
                return null;
            }
        }

        public object Readobject(string KeyName)
        {

            RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);

            if (rk == null) return null;
            try
            {
                // Returns the raw registry object, so this is the reader for values Write stored
                // from non-string types.
                using (rk) return rk.GetValue(KeyName.ToUpper());
            }

            catch (Exception e)
            {
                ShowErrorMessage(e, "Reading registry " + KeyName.ToUpper());
                return null;
            }
        }

        public bool Write(string KeyName, object Value)
        {


            // CreateSubKey opens the subkey for writing and creates it when absent. SetValue picks
            // the kind from the object's type: an int becomes a DWORD and a string a string value.
            try
            {
                // save value
                using (RegistryKey rk = baseRegistryKey.CreateSubKey(subKey))
                    rk.SetValue(KeyName.ToUpper(), Value);

                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Writing registry " + KeyName.ToUpper());
                return false;
            }
        }

        /// <summary>
        /// deletes the value named KeyName from this subkey
        /// </summary>
        public bool DeleteKey(string KeyName)
        {
            try
            {
                // Registry value names are case-insensitive, so a name that is not upper-cased
                // still matches what Write stored. CreateSubKey gives write access and creates the
                // subkey if it is missing.
                RegistryKey rk = baseRegistryKey.CreateSubKey(subKey);
                if (rk == null) return true;
                // A value that does not exist throws ArgumentException, which is reported and
                // returns false.
                using (rk) rk.DeleteValue(KeyName);
                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + subKey);
                return false;
                
            }
        }

        /// <summary>
        /// deletes all values and subkeys in this particular subkey
        /// </summary>
        public bool DeleteSubKeyTree()
        {
            try
            {
                // Existence is checked first because DeleteSubKeyTree throws for a missing subkey.
                // A missing subkey counts as success.
                RegistryKey rk = baseRegistryKey;

                // see if it exists
                RegistryKey sk1 = rk.OpenSubKey(subKey);
                sk1?.Close();

                // if found, delete it
                if (sk1 != null)
                    rk.DeleteSubKeyTree(subKey);

                return true;
            }
            catch (Exception e)
            {
                ShowErrorMessage(e, "Deleting SubKey " + subKey);
                return false;
            }
        }

        /// <summary>
        /// return the number of immediate subkeys of this particular subkey
        /// </summary>
        public int SubKeyCount()
        {
            try
            {
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);

                // A missing subkey gives 0, the same as one with no subkeys. ValueCount does the
                // same.
                if (rk != null) using (rk) return rk.SubKeyCount;
                else return 0;
            }

            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + subKey);
                return 0;
            }
        }

        /// <summary>
        /// return an array of strings containing the immediate subkeys
        /// of this particular key, or null if it does not exist
        /// </summary>
        public string[] Subkeys()
        {
            try
            {
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);

                // null means the subkey is missing, while an empty array means a subkey with no
                // children.
                if (rk != null)
                {
                    using (rk) return rk.GetSubKeyNames();
                }
                else
                    return null;
            }

            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + subKey);
                return null;
            }
        }
        
        /// <summary>
        /// Returns the value names of this subkey, or null when the subkey is missing.
        /// </summary>
        public string[] Subvalues()
        {
            try
            {
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);

                if (rk != null)
                {
                    using (rk) return rk.GetValueNames();
                }
                else
                    return null;
            }

            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving subkeys of " + subKey);
                return null;
            }
        }



        /// <summary>
        /// return the number of values in this particular subkey
        /// </summary>
        public int ValueCount()
        {
            try
            {
                RegistryKey rk = baseRegistryKey.OpenSubKey(subKey);

                if (rk != null) using (rk) return rk.ValueCount;
                return 0;
            }

            catch (Exception e)
            {
                ShowErrorMessage(e, "Retriving keys of " + subKey);
                return 0;
            }
        }

        /// <summary>
        /// If error reporting is desired, this function displays the error.
        /// </summary>
        private void ShowErrorMessage(Exception e, string Title)
        {
            // With ShowError on, every failure blocks on a modal message box. Turn it off to get
            // silent false, 0 or null results.
            if (showError == true)
                MessageBox.Show(e.Message,
                    Title, MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
        }
    }
}
