namespace MovieMaker.Communication.ITF
{
    public interface IPCContainer
    {
        HwaccelAbility DecodeAccelInfo { get; }

        CommandModel BuildCommand(MovieCommand command, object content, bool recodeCommand);

        /// <summary>The engine's answer, or "" when it could not be had.</summary>
        string Send(EPort port, CommandModel command, int timeoutMs);

        bool Start(EPort port);

        void Stop(EPort port);
    }
}
