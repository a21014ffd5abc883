using System.Drawing;
using System.Windows.Forms;
namespace Aras.Client.Controls
{
    /// <summary>
    /// Holds a task with the screen rectangle it was drawn in.
    /// </summary>
    class TaskItem
    {
        // Represent the task assigned to this object.
        Task task;
        internal virtual Task Task
        {
            get { return this.task; }
        }

         // Represent the area on the screen that the task is drawn in.
        int x, y, width, height;
        internal virtual Point Location
        {
            get { return new Point(x, y); }
        }
        internal virtual Rectangle Bounds
        {
            get { return new Rectangle(x, y, width, height); }
        }

         // Constructor takes the task to initiate the object.
        internal TaskItem(Task t)
        {
            this.task = t;
            x = y = 0;
            width = height = 0;
        } // constructor

         // Set the object's location
        internal virtual void setPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
         // Set the object's size
        internal virtual void setSize(int x, int y)
        {
            this.height = y - this.y + 1;
            this.width = x - this.x + 1;
        }

        internal virtual Size getSize()
        {
            return new Size(width, height);
        }
    }
}
