/*
 * Code 0 calls Module1.exit(0), code 1 passes the pointer to Module1.delete, other codes do
 * nothing, and any return is 0.
 */
using System;

namespace ZenlaTia
{
    public class Win32Raw
    {
        unsafe public static int PerformAdHocAction(int actionCode, IntPtr ptr)
        {
            if (actionCode == 0)
            {
                Module1.exit(0);
            }
            else if (actionCode == 1)
            {
                Module1.delete(ptr.ToPointer());
            }
            return 0;
        }
    }
}
