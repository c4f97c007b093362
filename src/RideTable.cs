using System;
using System.Collections.Generic;

namespace NorvaDor;

/// <summary>One choice a player can pick: its label and which cards win it.</summary>
public class RideOption
{
    public string Label;
    /// <summary>
    /// Takes the card's value and says whether this choice wins.
    /// </summary>
    public Func<int, bool> Wins; // given the card, does this choice win?
}

public class RideSeat
{
    public long Peer;
    public string Name;
    public int Bet;
    public RideStatus Status;
    /// <summary>
    /// Starts at 1.0 and is the factor applied to the bet.
    /// </summary>
    public double Multiplier = 1.0;
    /// <summary>
    /// -1 means nothing picked yet.
    /// </summary>
    public int Pick = -1; // index into options
    public string PickLabel; // what was bet on
    public string Result;
}

/// <summary>What one seat is paid, and why.</summary>
public class RideSettlement
{
    public RideSeat Seat;
    public int Payout;
    public string Note;
}

/// <summary>What one card did to the table.</summary>
public class RideRoundOutcome
{
    public string CardName;
    public string Headline;
    public bool HandOver;
    /// <summary>
    /// -1 means no card has been drawn.
    /// </summary>
    public int Card = -1;
    /// <summary>
    /// Seats that went on and seats that lost on this card.
    /// </summary>
    public List<RideSeat> Advanced = new();
    public List<RideSeat> Busted = new();
}
