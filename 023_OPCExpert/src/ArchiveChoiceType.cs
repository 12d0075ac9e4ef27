/*
 * Enumerates archive targets; None is first, so it is the default value.
 */
namespace OPCExpert
{
    public enum ArchiveChoiceType { None, CsvExcel, MqttBroker, AzureBroker, AmazonBroker, SQL, MySQL, MongoDB, SQLite, RestAPI, MqttDataDiode };
}
