/*
 * Comms message holder for TD2 whose entries group CommsMessage lists under one TD2MessageId.
 */
using LORVEVEX.ShipHUD;
using System;
using System.Collections.Generic;

namespace LORVEVEX.ScenarioSpecific
{
	public class TechDemo2CommsMessageHolder : BaseCommsMessageHolder<Td2CommsMessage>
	{
	}

	[Serializable]
	public class Td2CommsMessage
	{
		public TD2MessageId id;
		public List<CommsMessage> messages;
	}
}
