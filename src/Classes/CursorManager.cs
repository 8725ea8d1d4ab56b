namespace P3Tools2.Classes
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Manages the cursor stack of a form similar to WPF but for WinForm.
    /// </summary>
    /// <remarks>
    /// This was taken from:
    /// http://blogs.msdn.com/b/wpfsdk/archive/2008/04/18/change-the-default-cursor-of-a-wpf-control.aspx
    /// </remarks>
    public class CursorManager
    {
        private Form _Form;
        private Stack<Cursor> _stack = new Stack<Cursor>();

        public CursorManager(Form frm)
        {
            _Form = frm;
        }

        /// <summary>
        /// The returned handle is the stack depth after the push. A cursor set at depth 3 returns
        /// 3, and restoring 3 brings back the cursor that was showing before that call.
        /// </summary>
        public int SetCursor(Cursor cursor)
        {
            //Push the current cursor into the stack and then change the cursor.
            _stack.Push(_Form.Cursor);
            _Form.Cursor = cursor;

            // Return the handle to the pushed current cursor in the stack
            // NOTE: The handle is just the one based index of pushed item in the stack
            return _stack.Count;
        }

        public void RestoreCursor(int cursorHandle)
        {
            Cursor cursor = null;

            // A handle above the current depth means it has already been restored, so nothing
            // happens.
            if (cursorHandle <= _stack.Count)
            {
                // Retrieve all the pushed cursors from the stack which came 
                // after the cursor with the given cursor Handle                
                // Retrieve the cursor just before the one that was returned above
                do
                {
                    // This pops until the depth falls below the handle. The last cursor popped is
                    // the one that was current when that handle was issued, and any later pushes
                    // are thrown away with it.
                    cursor = _stack.Pop();
                } while (_stack.Count >= cursorHandle);

                _Form.Cursor = cursor;
            }
        }
    }
}
