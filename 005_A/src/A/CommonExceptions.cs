/*
 * Creates the ObjectDisposedException used after disposal, with a table message and no inner
 * exception.
 */
using System;

namespace A
{
    static class CommonExceptions
    {
        public static ObjectDisposedException/*!*/ CreateObjectDisposedException ()
        {
            return new ObjectDisposedException (PUT.YY (3291), (Exception)null);
        }
    }
}
