namespace MovieMaker.Infrastructure.Interfaces
{
    public interface IUserOperateData
    {
        /// <summary>Records what the user did in the user operation record.</summary>
        void GeneralOperate(string operateName, string operateDetail, bool isAsync);
    }
}
