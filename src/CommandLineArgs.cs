using System.Collections.Generic;

namespace CynoLix
{
    /// <summary>
    /// Arguments in the form Key=Value, split at the first '=' so that Base64 padding stays in the
    /// value; an argument without '=' is a key with an empty value. A key that was not passed
    /// reads null.
    /// </summary>
    public class CommandLineArgs
    {
        private readonly Dictionary<string, string> _args = new Dictionary<string, string>();

        public CommandLineArgs(string[] args)
        {
            foreach (var arg in args)
            {
                int index = arg.IndexOf('=');
                if (index < 0)
                {
                    _args[arg] = string.Empty;
                }
                else
                {
                    _args[arg.Substring(0, index)] = arg.Substring(index + 1);
                }
            }
        }

        public IEnumerable<string> Keys => _args.Keys;

        public bool ContainsKey(string key)
        {
            return _args.ContainsKey(key);
        }

        public string this[string key]
        {
            get { return _args.TryGetValue(key, out var value) ? value : null; }
            set { _args[key] = value; }
        }
    }
}
