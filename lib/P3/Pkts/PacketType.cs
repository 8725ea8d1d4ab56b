namespace P3.Pkts
{
    /// <summary>
    /// The type code in byte 5 of a packet; each value is its own 7-bit code. Unknown is never sent.
    /// </summary>
    public enum PacketType
    {
        Unknown,

        // the model, and the older-format (V3) model
        Config,
        Bank,
        Part,
        Bar,
        BankConfig,
        BankFTS,
        V3Config,
        PartsPlaylist,
        Pattern,

        // replies
        Ack,
        Nack,
        Retrans,
        Ack90,
        Nack2E,
        SuppressResponse9E,
        WriteAck,
        BankWriteAck,
        BankDataNak,

        // commands
        AckPrompt,
        AllDone,
        BankCmds,
        BankConfigCmds,
        BankData,
        BankDataAck,
        BankRequest,
        BankSend,
        BankSendComp,
        BlockTransferDevice,
        BlockTransferPC,
        Busy,
        Complete,
        DeviceInfoDevice,
        DeviceInfoPC,
        Error,
        FileTransferDevice,
        FileTransferPC,
        ForceToSong,
        InfoDownload,
        InfoDownloadAck,
        InfoRequest,
        InfoRequestAck,
        MemErase,
        Mode,
        ModelSpecific,
        ModelSpecificDevice,
        SongRequest,
        SystemInit,
        TransferComp,
        TransferStart,

        // firmware, data files and presets
        EnableOSMode,
        EnableOSMode_Request,
        FirmwareBulkDump,
        FirmwareBulkDumpRequest,
        SD_DataFileDump,
        ConfigArrayPkt,
        ContinousControllersPkt,
        PerformanceDataPkt,
        PerformanceNamesPkt,
        PresetMapPkt,
        PresetMessage1Pkt,
        PresetMessage2Pkt,
        PresetNamesPkt,
        SinglePresetPkt
    }
}
