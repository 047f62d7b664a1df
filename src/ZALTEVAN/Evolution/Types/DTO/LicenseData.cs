namespace ZALTEVAN.Evolution.Types.DTO
{
    /// <summary>
    /// The server's answer to a licence data request.
    /// </summary>
    public class GetLicenseDataResponse
    {
    }

    /// <summary>
    /// A request to reset the master key.
    /// </summary>
    public class ResetMasterKeyRequest
    {
        public string Password { get; set; }
    }

    /// <summary>
    /// The server's answer to a master key reset.
    /// </summary>
    public class ResetMasterKeyResponse
    {
    }
}
