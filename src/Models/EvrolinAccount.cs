/*
 * Holds a username with a password string; converting it to text yields only the username.
 */
namespace VellaTra.Models
{
    public class EvrolinAccount
    {
        public string Username { get; set; }
        public string EncPassword { get; set; }

        public override string ToString()
        {
            return Username;
        }
    }
}
