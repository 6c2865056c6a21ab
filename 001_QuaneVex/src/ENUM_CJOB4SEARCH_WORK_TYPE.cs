/*
 * Numeric codes for search jobs: online and offline results, their manual variants, and markers
 * for the start and finish of a search. The values run consecutively from 10101 to 10106.
 */
using System.Net.Sockets;
using System.Net.NetworkInformation;


//catch exception
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Security;

namespace QuaneVex
{
    enum ENUM_CJOB4SEARCH_WORK_TYPE
    {
        ENUM_CJOB4SEARCH_TYPE_ONLINE = 10101,
        ENUM_CJOB4SEARCH_TYPE_OFFLINE = 10102,
        ENUM_CJOB4SEARCH_TYPE_ONLINE_MANUAL = 10103,
        ENUM_CJOB4SEARCH_TYPE_OFFLINE_MANUAL = 10104,
        ENUM_CJOB4SEARCH_TYPE_STATUS_START = 10105,
        ENUM_CJOB4SEARCH_TYPE_STATUS_FINISH = 10106
    }
}
