/*
 * Contact message as a plain data carrier: title and text, the sender's name, email and phone,
 * plus the application id and creation time.
 */
using System;

namespace CALBEVEX.Mobile.Data
{
    public class ContactMessageDto
    {
        public string ApplicationId { get; set; }

        public DateTime CreatedAtUtc { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Name { get; set; }    
    }
}
