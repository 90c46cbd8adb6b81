/*
 * One prize game entry: the entrant's name, age as text, location and phone, the send time, and
 * the game and application ids.
 */
using System;

namespace CALBEVEX.Mobile.Data
{
    public class PrizeGameEntryDto
    {
        public string FullName { get; set; }

        public string Age { get; set; }

        public string Location { get; set; }

        public DateTime SentAt { get; set; }

        public string PhoneNumber { get; set; }

        public int PrizeGameId { get; set; }

        public string ApplicationId { get; set; }
    }
}
