/*
 * Codes of the drive's I/O function mapping and of its PDO settings.
 */
namespace MCManager.Models
{
    /// <summary>
    /// Direction of a PDO: transmitted or received by the drive.
    /// </summary>
    public enum PDOType
    {
        TPDO,
        RPDO
    }

    /// <summary>
    /// Transmission type of a PDO, in the order of the page's list: TPDO synchronous acyclic (0),
    /// synchronous cyclic (1-240), on remote request only (252-253), event driven (254-255);
    /// RPDO synchronous (0-240), asynchronous (254-255).
    /// </summary>
    public enum PDOTransmissionType
    {
        AcyclicUncSynchronous = 0,
        CyclicSynchronous = 1,
        FirstEventRemote = 2,
        FirstEventMC = 3,
        CyclicSemiSynchronous = 4,
        CyclicAsynchronous = 5
    }

    /// <summary>
    /// Function of a general purpose input (GPI mapping parameter value; 0 = none).
    /// </summary>
    public enum GPIMappingParameter : ushort
    {
        GFMP_PCL = 1,
        GFMP_NCL = 2,
        GFMP_HS = 3,
        GFMP_GE = 4,
        GFMP_FR = 5
    }

    /// <summary>
    /// Function of a general purpose output (GPO mapping parameter value, 0x2A11; 0 = none).
    /// </summary>
    public enum GPOMappingParameter : ushort
    {
        MAPPING_BRAKE = 1,
        MAPPING_HM_HEALTH = 2,
        MAPPING_INTERNAL_LIMIT = 3,
        MAPPING_TARGET_REACHED = 4,
        MAPPING_INTERNAL_GENERATOR = 5
    }

    /// <summary>
    /// Output numbers GPO1..GPO8 of the GPIO mapping.
    /// </summary>
    public enum EGPIOMappingValue : ushort
    {
        EGPIOM_GPO1 = 1,
        EGPIOM_GPO2 = 2,
        EGPIOM_GPO3 = 3,
        EGPIOM_GPO4 = 4,
        EGPIOM_GPO5 = 5,
        EGPIOM_GPO6 = 6,
        EGPIOM_GPO7 = 7,
        EGPIOM_GPO8 = 8
    }
}
