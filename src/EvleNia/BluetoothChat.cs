namespace BluetoothChat
{
    /// <summary>The Bluetooth chat service NearBy imports the members of; it uses none.</summary>
    public static class BluetoothChatService
    {
    }
}
