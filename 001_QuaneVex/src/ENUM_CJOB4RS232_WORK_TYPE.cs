/*
 * Numeric codes for serial-command jobs; SendCommand compares its Command argument with these and
 * acts only on the model-name value.
 */
namespace QuaneVex
{
    enum ENUM_CJOB4RS232_WORK_TYPE
    {
        ENUM_CJOB4RS232_TYPE_POWERON = 10201,
        ENUM_CJOB4RS232_TYPE_POWEROFF = 10202,
        ENUM_CJOB4RS232_TYPE_MODELNAME = 10203,
        ENUM_CJOB4RS232_TYPE_BLANKON = 10204,
        ENUM_CJOB4RS232_TYPE_BLANKOFF = 10205,
        ENUM_CJOB4RS232_TYPE_POWERSTATUS = 10206
    }
}
