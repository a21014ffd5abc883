/*
 * Bit-flag HTTP authentication schemes; the upload code picks Negotiate or Ntlm from a 401
 * challenge.
 */
using System;

namespace Aras.Utils
{
    [Flags]
    enum AuthenticationSchemes
    {
        None = 0,
        Digest = 1,
        Negotiate = 2,
        Ntlm = 4,
        Basic = 8,
        Anonymous = 16,
        IntegratedWindowsAuthentication = 32
    }
}
