/*
 * Holds an outgoing chat message tied either to a numeric task or to a plan and work pair, with
 * each constructor chaining so Id starts as Guid.Empty.
 */
using System;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
	public class ChatMessageForSending
	{
		public Guid Id { get; set; }
		public string Message { get; set; }
		public string PlanId { get; set; }
		public Guid WorkId { get; set; }
		/// <summary>
		/// Stays null when the plan and work constructor is used.
		/// </summary>
		public int? TaskId { get; set; }

		public ChatMessageForSending()
		{
			Id = Guid.Empty;
		}

		private ChatMessageForSending(string message) : this()
		{
			Message = message;
		}

		public ChatMessageForSending(string message, int taskId) : this(message)
		{
			TaskId = taskId;
		}

		public ChatMessageForSending(string message, string planId, Guid workId) : this(message)
		{
			PlanId = planId;
			WorkId = workId;
		}
	}
}
