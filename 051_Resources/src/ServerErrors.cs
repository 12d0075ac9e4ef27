namespace Resources
{
    public enum ComputerErrorCode : uint
    {
        /// <summary>
        /// Computer errors follow on from the ServerErrorCode base at offset 256, so the two ranges
        /// do not collide.
        /// </summary>
        PortFailed = 0x87000000 + 256,          //2264924416
        UserAccountFailed = 0x87000000 + 257,  //2264924417
        Firewalled = 0x87000000 + 258        //2264924418
    }

    //Enumeration used to identify errors in XiServer Connection and its algorithms
    public enum ServerErrorCode : uint
    {
        /// <summary>
        /// Every server code is 0x87000000 plus an offset, so None is the base value itself and not
        /// zero; a plain zero check will not detect it.
        /// </summary>
        None = 0x87000000,
        Killed = 0x87000000 + 3,
        Synchronous = 0x87000000 + 4,
        ResultFilter = 0x87000000 + 5,
        TimedOut = 0x87000000 + 6,
        EndPointDoesntExist = 0x87000000 + 7,
        EndPointNotSupported = 0x87000000 + 8,
        WrappedServerKilled = 0x87000000 + 9,
        NonCompliantXi = 0x87000000 + 10,                   //<---- when version didnt match information is not available 2264924170
        NonCompliantDCOM = 0x87000000 + 11,
        ExcelImportError = 0x87000000 + 12,               // error connecting to excel add-in feedback was 2264924172
        NotConnected = 0x87000000 + 13,
        NotFound = 0x87000000 + 14,                               //The requested ServerConnection does not exist
        UpdateRateTooFast = 0x87000000 + 15,              //The Subscription could not be modified at rate specified.
        UAKeepAliveFail = 0x87000000 + 16,
        HeaderNotFound = 0x87000000 + 17,
        MonitorSubscription = 0x87000000 + 18,
        /// <summary>
        /// New codes must stay under offset 256, where the ComputerErrorCode values begin.
        /// </summary>
        ArchiveFull = 0x87000000 + 19
    }
}
