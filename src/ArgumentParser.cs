/*
 * Splits command-line tokens into named switches with their values and a list of plain arguments.
 * A token starting with '-' or '/' names a switch. Each later plain token is added to that
 * switch's values until the next switch appears. Tokens before any switch go to Arguments. Unless
 * case-sensitive, switch names are stored lowercased and the indexer lowercases the lookup the
 * same way, so "-D" given on the command line is found by Switch["d"].
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Certificate_Expiration_Alerter
{
    public class ArgumentParser
    {
        #region inner classes

        public class ArgumentSwitch {
            private string m_name;
            public StringCollection Values;

            public ArgumentSwitch() : this("") {}
            public ArgumentSwitch(string name) {
                m_name = name;
                Values = new StringCollection();
            }

            public string Name { get { return m_name; } }
        }

        public class ArgumentSwitches : ArrayList {
            private bool m_bCaseSensitive;

            public ArgumentSwitches() : this(false) {}
            public ArgumentSwitches(bool bCaseSensitive) {
                m_bCaseSensitive = bCaseSensitive;
            }

            /// <summary>
            /// Searches the list in order and returns null when no switch of that name was given;
            /// callers use null to tell an absent switch from one that has no values.
            /// </summary>
            public ArgumentSwitch this [string name] {
                get {
                    ArgumentSwitch AS = null;
                    string s;

                    if(m_bCaseSensitive) {
                        s = name;
                    } else {
                        s = name.ToLower();
                    }
                    foreach(ArgumentSwitch Switch in this) {
                        if(Switch.Name == s) {
                            AS = Switch;
                            break;
                        }
                    }
                    return AS;
                }
            }

            public bool CaseSensitive { get { return m_bCaseSensitive; } }
        }

        #endregion inner classes

        #region members

        public ArgumentSwitches Switch;

        public StringCollection Arguments;

        #endregion members

        #region constructors

        public ArgumentParser() : this(new string[0], false) {}
        public ArgumentParser(string[] args) : this(args, false) {}
        public ArgumentParser(string[] args, bool bCaseSensitive) {
            Arguments = new StringCollection();
            Switch = new ArgumentSwitches(bCaseSensitive);
            AddArguments(args);
        }

        #endregion constructors

        #region methods

        public void AddArguments(string[] args) {
            // Starts at the plain-argument list, so tokens before the first switch land in
            // Arguments.
            StringCollection targetForNextArgument = Arguments;
            string s;
            ArgumentSwitch pSwitch;

            // A repeated switch reuses its existing entry, so "-d 1 -d 2" leaves two values under
            // d. A switch followed directly by another switch keeps zero values.
            foreach(string arg in args) {
                // Only the first character decides, so a token such as "-5" counts as a switch
                // named "5", not as a value.
                switch(arg.Substring(0, 1)) {
                    case "-":
                    case "/":
                        s = arg.Substring(1);
                        pSwitch = Switch[s];
                        if(pSwitch == null) {
                            if(!Switch.CaseSensitive) {
                                s = s.ToLower();
                            }
                            pSwitch = new ArgumentSwitch(s);
                            Switch.Add(pSwitch);
                        }
                        targetForNextArgument = pSwitch.Values;
                        break;
                    default:
                        targetForNextArgument.Add(arg);
                        break;
                }
            }
        }

        public bool CaseSensitive { get { return Switch.CaseSensitive; } }

        #endregion methods
    }
}
