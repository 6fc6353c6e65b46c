using UnityEngine;

/// <summary>
/// Refill rules per ticket type.
/// </summary>
public class TicketsStaticData
{
	public TicketType	TicketType;

	public int			MinutesToRefill;

	public int			MaxTickets;

	public uint			RefillPrice;
}
