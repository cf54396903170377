/*
 * Turns command-line tokens into a lookup from lowercased names, with leading dashes and slashes
 * removed, to values. A token "name=value" is split at its first '=', so "--Mode= Fast" stores
 * mode with the value "Fast", and a bare token stores an empty value. Lookups lowercase the query
 * but do not strip prefixes, so callers pass plain names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ap.installer.Utils
{
    /// <summary>
    /// This class will handle arg parsing supporting dash and slash
    /// </summary>
    class CmdLineArgs
    {
        Dictionary<string, string> _args = new Dictionary<string, string>();

        internal CmdLineArgs(params string[] args)
        {            
            // Parse
            foreach (string a in args)
            {
                var parsed = a.Split(new char[] { '=' },2);

                // A token that starts with '=' has an empty name and is skipped.
                if (!String.IsNullOrEmpty(parsed[0]))
                {
                    // has two parts
                    if (parsed.Count() > 1)
                    {
                        var name = parsed[0].ToLower().TrimStart(new char[] { '-', '/' });
                        var value = parsed[1];
                        // For name=value tokens, a later duplicate overwrites the earlier value.
                        if (_args.ContainsKey(name.Trim()) )
                        {
                            _args[name.Trim()] = value.Trim();
                        }
                        else
                        {
                            _args.Add(name.Trim(), value.Trim());
                        }
                    }
                    else
                    {
                        var name = a.ToLower().TrimStart(new char[] { '-', '/' });
                        // A bare flag never overwrites a value already stored, so "x=5 x" keeps
                        // "5".
                        if (!_args.ContainsKey(name.Trim()))
                        {
                            _args.Add(name.Trim(), String.Empty);
                        }

                    }
                }
            }
        }

        internal bool CheckArg(string name)
        {
            return _args.ContainsKey(name.ToLower());
        }

        internal string GetArgValue(string name)
        {
            if(_args.ContainsKey(name.ToLower()))
                return _args[name.ToLower()];
            else
                return null;
        }

        internal int GetIntArgValue(string name)
        {            
            if (_args.ContainsKey(name.ToLower()))
            {
                int retVal = 0;
                if( int.TryParse( _args[name.ToLower()],out retVal))
                    return retVal;
            }

            // Missing and unparsable values both give 0, so "count=abc" cannot be told apart from
            // "count=0".
            return 0;
        }
    }
}
