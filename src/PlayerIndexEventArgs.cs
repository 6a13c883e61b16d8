using System;

#region PlayerIndexEventArgs

/// <summary>
/// Event data that carries a controller index.
/// </summary>
internal sealed class PlayerIndexEventArgs : EventArgs
{
    private readonly Microsoft.Xna.Framework.PlayerIndex usedPlayerIndex;
    public PlayerIndexEventArgs(Microsoft.Xna.Framework.PlayerIndex index)
    {
        usedPlayerIndex = index;
    }

    public Microsoft.Xna.Framework.PlayerIndex GetPlayerIndex()
    {
        return usedPlayerIndex;
    }

}

#endregion
