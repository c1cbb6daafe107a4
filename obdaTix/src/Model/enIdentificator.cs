namespace obdaTix.Model
{
    /// <summary>
    /// Идентификаторы параметров, их типов, групп, единиц и значений перечислений; числа те же, что
    /// у камеры (0x1xxx - типы, 0x2xxx - группы, 0x3xxx - параметры, 0x4xxx - единицы,
    /// 0x5xxx - значения перечислений).
    /// </summary>
    public enum enIdentificator
    {
        NONE = 0,

        STID_SCALAR = 0x1001,
        STID_ENUM = 0x1002,
        STID_STRING = 0x1003,

        SGID_INFO = 0x2001,
        SGID_SYNC = 0x2002,
        SGID_ADJUST = 0x2003,

        SID_PERIOD = 0x3002,
        SID_EXPOSITION = 0x3004,
        SID_ROI_X = 0x3017,
        SID_ROI_Y = 0x3018,
        SID_ROI_W = 0x3019,
        SID_ROI_H = 0x301A,
        SID_BIN_X = 0x301B,
        SID_BIN_Y = 0x301C,
        SID_SYNC_BSOURCE = 0x3021,
        SID_SYNC_MODE = 0x3022,
        SID_MODE = 0x3031,
        SID_INFO_CAMERA_NAME = 0x3101,
        SID_INFO_CAMERA_SERNUM = 0x3104,
        SID_INFO_CAMERA_TEMP = 0x3105,
        SID_TERMO_CAMERA_VALUE = SID_INFO_CAMERA_TEMP,
        SID_INFO_SENSOR_TEMP = 0x3106,
        SID_TERMO_SENSOR_VALUE = SID_INFO_SENSOR_TEMP,
        enFleSize = 0x3110,

        UID_PIX = 0x4001,

        LSID_SYNC_INTERNAL = 0x5001,
        ERID_INTERNAL = LSID_SYNC_INTERNAL,
        LSID_SYNC_SOFT = 0x5002,
        ERID_SOFT = LSID_SYNC_SOFT,
        LSID_SYNC_EXTERNAL = 0x5003,
        ERID_TTL = LSID_SYNC_EXTERNAL,
        LSID_SYNC_SINGLE_FRAME = 0x5004,
        LSID_SYNC_DOUBLE_FRAME = 0x5005,
        LSID_SYNC_MULTI_FRAME = 0x5006,
    }
}
