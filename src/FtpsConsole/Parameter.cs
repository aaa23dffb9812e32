/*
 * Holds one command-line value together with its kind, and checks it. Validate returns true when
 * the value passes, and prints an error and ends the process with -1 when it fails. It returns
 * false for kinds it does not check: srv, user, pw and remotefile.
 */
using System;
using System.IO;
namespace Ftps
{
    //Model of arguments for FTPS
    public class Parameter 
    {
        public readonly object value;
        public readonly TypeParameter type;
        public Parameter(object value, TypeParameter type)
        {
            this.value = value;
            this.type = type;
        }
        /// <summary>
        /// actualValue is the action chosen so far and is read only for localfile; for other kinds
        /// it may stay null.
        /// </summary>
        public bool Validate(TypeParameter type, object actualValue = null)
        {
            switch (type)
            {
                case TypeParameter.port:
                    // A missing port value counts as valid.
                    if (value != null)
                    {
                        int intResult = 0;
                        // The port must parse as an integer in the range 0 to 65535, e.g. "21"
                        // passes and "70000" fails.
                        if (Int32.TryParse((string)value, out intResult) && intResult >= 0 && intResult <= 65535)
                        {
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("Ftps.exe: Port Not Valid");
                            Environment.Exit(-1);
                        }
                    }
                    else
                        return true;
                    break;
                case TypeParameter.action:
                    // IsDefined on a string matches enum names exactly and case-sensitively: "PUT"
                    // passes, "put" fails.
                    if (Enum.IsDefined(typeof(FtpHandling.Actions),value))
                    { return true; }
                    else
                    {
                        Console.WriteLine("Ftps.exe: Action Not Valid");
                        Environment.Exit(-1);
                    }
                break;
                case TypeParameter.localfile:
                    // For an upload, the local file must already exist. For a download or delete,
                    // only its folder must exist, since a download creates the file.
                    if ((FtpHandling.Actions)actualValue == FtpHandling.Actions.PUT)
                    {
                        if (File.Exists((string)value))
                        {
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("Ftps.exe: local file Not Valid");
                            Environment.Exit(-1);
                        }
                    }
                    else
                    {
                        // A relative path is resolved against the current directory before its
                        // folder is checked.
                        FileInfo tempFile = new FileInfo((string)value);
                        if (tempFile.Directory.Exists)
                        {
                            return true;
                        }
                        else
                        {
                            Console.WriteLine("Ftps.exe: local path Not Valid");
                            Environment.Exit(-1);
                        }
                    }
                    break;
                default:
                    return false;

            }

            return false;
        }
        public enum TypeParameter
        {
            srv,
            port,
            user,
            pw,
            action,
            localfile,
            remotefile
        }
    }
}
