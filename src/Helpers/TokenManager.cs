using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.IO.Pipes;

namespace VellaTra.Helpers
{
    public static class TokenManager
    {
        /// <summary>
        /// True once the JWT's expiry (its exp claim) has passed.
        /// </summary>
        public static bool IsTokenExpired(string token)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            return tokenHandler.ReadJwtToken(token).ValidTo <= DateTime.UtcNow;
        }

        /// <summary>
        /// Hands the signed-in token to the client just started, as one line on the local pipe
        /// "ClassicUO" that the client serves. A client that does not answer within a few seconds
        /// is logged and the launch goes on.
        /// </summary>
        public static void SendTokenToClient(string token)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", "ClassicUO", PipeDirection.Out))
                {
                    pipe.Connect(5000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        writer.WriteLine(token);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Unable to hand the token to the client");
                LogHelper.LogError(ex);
            }
        }
    }
}
