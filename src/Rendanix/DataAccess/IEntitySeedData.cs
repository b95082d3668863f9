/*
 * Declares fixed seed rows of entity T, which needs a parameterless constructor.
 */
namespace Rendanix.DataAccess;

/// <summary>种子数据：启动时插入库中尚无其 Id 的行</summary>
public interface IEntitySeedData<T> where T : class, new()
{
    IEnumerable<T> HasData();
}
