/*
 * A plain value holding the proxy switch, address, port and credentials. The copy constructor
 * forwards each property, and the strings it copies are shared references, which does no harm
 * because strings are immutable.
 */
namespace GalbeLor {

    /// <summary>
    /// Proxy used for the server calls; kept in config.fa with the password encrypted.
    /// </summary>
    public struct ProxySettingsStruct {

        public bool Enable { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public ProxySettingsStruct(bool _enable, string _address, int _port, string _username, string _password) : this() {

            Enable   = _enable;
            Address  = _address;
            Port     = _port;
            Username = _username;
            Password = _password;
        }
        public ProxySettingsStruct(ProxySettingsStruct copy) : this(copy.Enable, copy.Address, copy.Port, copy.Username, copy.Password) {
        }
    }
}
