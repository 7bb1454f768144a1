using System;
using System.IO;
using System.Collections.Generic;
using TurboVUi;
using mototrbo_lib.XCMP;

namespace DispatchCore.UserManager
{
    /// <summary>
    /// Reads a CSV contact list with the columns: name, type, id, optional endpoint, optional
    /// aliases.
    /// </summary>
    public class ContactListImporter
    {
        const string DIG_PRI1 = "PRI";
        const string DIG_PRI2 = "DIG PRI";
        const string DIG_GRP1 = "GRP";
        const string DIG_GRP2 = "DIG GRP";
        const string MDC_PRI1 = "MDC";
        const string MDC_PRI2 = "MDC PRI";
        const string MDC_GRP = "MDC GRP";
        const string GROUP_ORDER = "GroupOrder";

        public ContactListImporter()
        {
        }

        /// <summary>
        /// Throws if the file cannot be read. Any bad line throws with its 1-based line number, and
        /// nothing is returned.
        /// </summary>
        public ContactSubscriberList LoadFrom(string path)
        {
            List<ContactSubscriber> nlist = new List<ContactSubscriber>();
            List<string> order = new List<string>();

            string[] lines = File.ReadAllLines(path);

            // Ignore the first line, as it's just a header
            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    string line = lines[i];

                    if (string.IsNullOrWhiteSpace(line)) continue;

                    string[] str = GetColumns(line);
                    // Rows with fewer than two columns throw here. Rows whose type is neither a
                    // contact nor GroupOrder are skipped silently.
                    string type = str[1];

                    if (IsContact(type))
                    {
                        ContactSubscriber sub = GetSubscriberFromCols(str);
                        nlist.Add(sub);
                    }
                    else if (type.Trim().ToLower() == GROUP_ORDER.ToLower())
                    {
                        // Only the last GroupOrder row counts. Its entries are taken from the
                        // third column onward.
                        order.Clear();
                        for (int p = 2; p < str.Length; p++)
                        {
                            order.Add(str[p]);
                        }
                    }
                }
                catch(Exception err)
                {
                    throw new Exception("Error on line: " + (i + 1), err);
                }
            }

            return new ContactSubscriberList(nlist.ToArray(), order.ToArray());
        }

        string[] GetColumns(string line)
        {
            // split on comma
            string[] str = line.Split(',');

            // trim quotes type stuff
            for (int i = 0; i < str.Length; i++)
            {
                // Strips only quote characters at both ends. Spaces stay, and a quoted cell with
                // commas is split here too: the alias cell is joined again from its columns.
                str[i] = str[i].Trim('"');
            }

            return str;
        }

        bool IsContact(string cmd)
        {
            // Type matching ignores case and surrounding spaces.
            cmd = cmd.ToUpper().Trim();
            return cmd == DIG_PRI1
                || cmd == DIG_PRI2
                || cmd == DIG_GRP1
                || cmd == DIG_GRP2
                || cmd == MDC_PRI1
                || cmd == MDC_PRI2
                || cmd == MDC_GRP;
        }

        ContactSubscriber GetSubscriberFromCols(string[] cols)
        {
            if (cols.Length < 3)
            {
                throw new Exception("Invalid contact format");
            }

            string name = cols[0];
            string type = cols[1];
            string id = cols[2];
            TurboVUiEndPoint ipep = null;
            if (cols.Length >= 4)
            {
                try
                {
                    // An endpoint that does not parse is left null, and the contact is still
                    // loaded.
                    ipep = TurboVUiEndPoint.Parse(cols[3]);
                }
                catch
                {
                }
            }

            string[] aliases = new string[0];
            if (cols.Length >= 5)
            {
                //we trim the whitespace oin addition to the comma and semicolon split due to some user-created lines looking like: "2 digits, star-O, percent"
                aliases = string.Join(",", cols, 4, cols.Length - 4).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < aliases.Length; i++)
                {
                    aliases[i] = aliases[i].Trim();
                }
            }

            User user = CreateUserFromParams(type, id);
            return new ContactSubscriber(user,name, ipep, aliases);
        }

        User CreateUserFromParams(string userType, string id)
        {
            // Spaces around the type are ignored, as in IsContact and the GroupOrder check.
            userType = userType.ToUpper().Trim();

            // Digital ids are decimal. MDC ids are hexadecimal: "1A2" becomes 418.
            if (userType == DIG_PRI1 || userType == DIG_PRI2)
            {
                return User.CreateRadioId(
                    XCMP_CALLCTRL_REMOTE_ADDR_TYPE.XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO_DIGITAL,
                    GetAliasTableId(id, 10),
                    "");
            }
            else if (userType == DIG_GRP1 || userType == DIG_GRP2)
            {
                return User.CreateDigitalGroupId(GetAliasTableId(id, 10), "");
            }
            else if (userType == MDC_PRI1 || userType == MDC_PRI2)
            {
                return User.CreateRadioId(
                    XCMP_CALLCTRL_REMOTE_ADDR_TYPE.XCMP_CALLCTRL_REMOTE_ADDR_TYPE_RADIO,
                    GetAliasTableId(id, 16),
                    "");
            }
            else if (userType == MDC_GRP)
            {
                return User.CreateMDCGroupId(GetAliasTableId(id, 16), "");
            }
            else throw new Exception("Subscriber type not recognized: " + userType);
        }

        uint GetAliasTableId(string str, int fromBase)
        {
            // Surrounding spaces are ignored. Throws on text that is not a number in the given base,
            // or that does not fit in 32 bits.
            return Convert.ToUInt32(str.Trim(), fromBase);
        }
    }
}
