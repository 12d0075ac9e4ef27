namespace MQTT_Library
{
    /// <summary>
    /// Holds a client's identity, optional credentials, and whether that client may publish or
    /// subscribe. Both permissions are on by default.
    /// </summary>
    public class ClientConfiguration
    {
        // Used to identify unique clients
        public string ID { get; set; }

        // Leave empty if not utilized.
        public string Username { get; set; }

        // Leave empty if not utilized.
        public string Password { get; set; }


        // Defines whether MQTT client can publish data. 
        public bool AllowPublish { get; set; } = true;


        // Defines whether MQTT client can subscribe to data.
        public bool AllowSubscribe { get; set; } = true;


        public ClientConfiguration(string id)
        {
            this.ID = id;
        }
        /// <summary>
        /// Runs the ID constructor first, then sets the credentials.
        /// </summary>
        public ClientConfiguration(string id, string username, string password) : this(id)
        {
            this.Username = username;
            this.Password = password;
        }
    }
}
