/*
 * Declares an MQTT subclass with only an empty parameterless constructor, so it adds no behavior
 * of its own.
 */
using Debugging;
using Logging;
using Microsoft.Azure.Devices.Client;
using Microsoft.Azure.Devices.Client.Exceptions;
using Microsoft.Azure.Devices;
using Microsoft.Azure.Devices.Shared;
using MQTT_Library;
using Newtonsoft.Json;
using Resources.Extensions;
using System.Security.Cryptography;

namespace Resources
{
    public class AzureIoTOLD : MQTT
    {
        public AzureIoTOLD()
        {
        }
    }
}
