using NORNEZA.Infrastructure.Core;

namespace NORNEZA.MS.Domain.Entities.BS
{
    public class T_BS_SAFE_CHECK_SUM_ALL : EntityBase
    {
    }
}
