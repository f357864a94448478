/*
 * Enums of the drive model: the data and access types of the object dictionary, the kinds of
 * motion controller, and the commands the Motion window takes from other pages.
 */
namespace MCManager.Models
{
    /// <summary>
    /// Data type of a dictionary object, as named in the object dictionary file. ALL marks a
    /// placeholder object that stands for any type.
    /// </summary>
    public enum DataTypeValue
    {
        INTEGER8,
        INTEGER16,
        INTEGER32,
        INTEGER64,
        UNSIGNED8,
        UNSIGNED16,
        UNSIGNED32,
        UNSIGNED64,
        ALL
    }

    /// <summary>
    /// Access of a dictionary object: read/write, read only, write only or constant.
    /// </summary>
    public enum AccessTypeValue
    {
        RW,
        RO,
        WO,
        CONST
    }

    /// <summary>
    /// Kind of motion controller; a drive found on the network is a SingleAxis controller.
    /// </summary>
    public enum MotionControllerType
    {
        SingleAxis,
        XLR8,
        ETHERCAT_IGNITION_MANAGER
    }

    /// <summary>
    /// Commands sent to a drive's Motion window: stop the running motion (DRVSTART), or select the
    /// position, speed or torque mode (Homing: the window takes it as its torque command).
    /// </summary>
    public enum MotionCommands
    {
        DRVSTART,
        Position,
        Speed,
        Homing
    }
}
