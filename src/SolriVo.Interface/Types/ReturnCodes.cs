/*
 * Lists the integer result codes by name, with zero meaning success and every other member
 * negative, grouped by range: interface codes from -1 to -12, connection codes from -21 to -31,
 * server codes at -51 and -52, then codes from -101 to -110 and -201.
 */
namespace SolriVo.Interface.Types
{
    /// <summary>
    /// Every code the native Esprit API can return; WCF cannot send a value the enum lacks.
    /// </summary>
    public enum ReturnCodes
    {
        Success = 0,
        InterfaceErrorInExecution = -1,
        InterfaceWrongParameter = -2,
        InterfaceSpectrumBufferEmpty = -3,
        InterfaceParameterMissing = -4,
        InterfaceTooManyParameters = -5,
        InterfaceUserTerminated = -6,
        InterfaceTimeout = -7,
        InterfaceUnknownValueName = -8,
        InterfaceWrongValueType = -9,
        InterfaceNoLicence = -10,
        InterfaceResultBufferInsufficient = -11,
        InterfaceHardwareLocked = -12,
        /// <summary>
        /// Connection codes begin at -21, so -13 through -20 have no member.
        /// </summary>
        ConnectionUnknownError = -21,
        ConnectionInterfaceNotConnected = -22,
        ConnectionParameterMissing = -23,
        ConnectionAnswerTimeout = -24,
        ConnectionServerNotResponding = -25,
        ConnectionResultMissing = -26,
        ConnectionNoInterface = -27,
        ConnectionInvalidLogin = -28,
        ConnectionNoConnectionToServer = -29,
        ConnectionServerError = -30,
        ConnectionActionAborted = -31,
        ServerParameterMissing = -51,
        ServerFunctionNotImplemented = -52,
        /// <summary>
        /// Members from here on carry no prefix naming their range.
        /// </summary>
        WrongParameter = -101,
        FileDoesNotExist = -102,
        InvalidConnection = -103,
        NoAnswer = -104,
        CannotStartProcess = -105,
        InvalidResultData = -106,
        SettingsNotFound = -107,
        InvalidServerConnection = -108,
        ErrorInExecution = -109,
        InterfaceBusy = -110,
        /// <summary>
        /// Sits alone at -201, outside every other range.
        /// </summary>
        ConnectionAlreadyExitstOrIdExitst = -201
    }
}
