using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    /// <summary>
    /// the object is defined to work with the Task object in the Project tree via COM
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("5B4FB253-E2F4-42c4-B226-6028EEE4D27E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITaskComIncoming
    {
        /// <summary>
        /// To get the task ID. 
        /// </summary>
        /// <returns> The task ID as a string </returns>
        string GetId();

        /// <summary>
        /// Gets the task name
        /// </summary>
        /// <returns> The task name as a string</returns>
        string GetName();

        /// <summary>
        /// To get the task display name. 
        /// If the day according to localization setings contains [{") characters it returns contains the next value:ID + ". " + (string) value The field. 
        /// Otherwise if the task name is not empty it returns the name else it returns default name, if the parent's is sequense type returns index + 1 otherwise the child number from start dates ordering
        /// </summary>
        /// <returns> returns the task DisplayName property</returns>
        string GetDisplayName();
        
        /// <summary>
        /// Set up the values by day.
        /// </summary>
        /// <param name="value"> Sets up the values for the current DurationCaption in days. </param>
        void SetDuration(int value);

        /// <summary>
        /// Gets the time visible  length. 
        /// </summary>
        /// <returns>returns the task Duration property</returns>
        int GetDuration();

        /// <summary>
        /// Sets the Work duration. 
        /// </summary>
        /// <param name="value">The Work duration </param>
        void SetWorkingDuration(int value);

        /// <summary>
        /// Gets the work duration
        /// </summary>
        /// <returns>returns the task WorkingDuration property</returns>
        int GetWorkingDuration();

        /// <summary>
        /// Gets the etmin and etmax
        /// </summary>
        /// <returns>An enumerable "Times_Fields"{5} containing the task ETMIN ETMAX properties</returns>
        Times_Fields GetDelta();

        /// <summary>
        /// Assigned the value to the user's variable
        /// </summary>
        /// <param name="value"> The value is any object and will be assigned to the task UserData property</param>
        void SetUserData(object value);
        
        /// <summary>
        /// Gets the  user's variable
        /// </summary>
        /// <returns>Returns the task UserData property</returns>
        object GetUserData();
        
        /// <summary>
        /// Gets the task parent task object
        /// </summary>
        /// <returns> a task</returns>
        ITaskComIncoming GetParentTask();
        
        /// <summary>
        /// Gets the number of child tasks a task list
        /// </summary>
        /// <returns> the number of child tasks</returns>
        int GetChildTaskCount();

        /// <summary>
        /// Sets up the state of task - selected or not
        /// </summary>
        /// <param name="value">true - if task is currently selected, false - if task isn't selected </param>
        void SetSelected(bool value);
        
        /// <summary>
        /// Gets the state of task - selected or not selected
        /// </summary>
        /// <returns>true - selected, false - not selected   </returns>
        bool GetSelected();
        
        /// <summary>
        /// Gets the IsMilestone property of the task
        /// </summary>
        /// <returns>the IsMilestone property of the task </returns>
        int GetIsMilestone();
        
        /// <summary>
        /// Gets the ReferenceToPans property of the task
        /// </summary>
        /// <returns>the ReferenceToPans property of the task </returns>
        string GetPredecessor();
        
        /// <summary>
        /// Sets the ReferenceToPans property for the task
        /// </summary>
        /// <param name="val">the string ReferenceToPans property of the task </param>
        void SetPredecessor(string val);
        /// <summary>
        /// Gets the Assigned property value of the task
        /// </summary>
        /// <returns>The string Assigned property of the task </returns>
        string GetAssigned();
        
        /// <summary>
        /// Sets the Assigned property value of the task
        /// </summary>
        /// <param name="val">The string Assigned property of the task </param>
        void SetAssigned(string val);

        /// <summary>
        /// Gets the Num property value of the task
        /// </summary>
        /// <returns>The string  Num property of the task </returns>
        string GetNum();

        /// <summary>
        /// Sets the Num property value of the task
        /// </summary>
        /// <param name="val">The string Num property of the task </param>
        void SetNum(string val);
        
        /// <summary>
        /// Sets the IsMilestone property of the task
        /// </summary>
        /// <param name="val">The string IsMilestone property of the task </param>
        void SetIsMilestone(int val);

        /// <summary>
        /// don't use I.8
        /// </summary>
        /// <returns>The dependency line</returns>
        [Obsolete("Don't use the method")]
        IDependencyComIncoming GetSelectedDependency();

        /// <summary>
        /// This method sets the "Percent" property of a task object. Percent must be between 0 and 100.
        /// </summary>
        /// <param name="value">A valid integer between 0 and 100.</param>
        void SetPercent(int value);

        /// <summary>
        /// This method gets the "Percent" property of a task object. Percent shows the progress in percents of task doing.
        /// </summary>
        /// <returns>Percent property value</returns>
        int GetPercent();

        /// <summary>
        /// Sets the Deliverable Property of the object
        /// </summary>
        /// <param name="value">The string of the "Deliverable" property </param>
        void SetDeliverable(string value);
        
        /// <summary>
        /// Gets Deliverable porperty of the task
        /// </summary>
        /// <returns>A string of the task Deliverable property </returns>
        string GetDeliverable();
        /// <summary>
        /// don't use 
        /// </summary>
        /// <param name="t">a task</param>
        /// <returns>a parent </returns>
        [Obsolete("Don't use the method")]
        IDependencyComIncoming AddDependency(ITaskComIncoming t);
        
        /// <summary>
        /// Gets the task with the specified Id
        /// Searches in the task and dependent task's and other in child tasks of the specified task 
        /// </summary>
        /// <param name="id">The task ID</param>
        /// <returns>The task with the specified Id or null</returns>
        ITaskComIncoming GetTask(Int32 id);

        /// <summary>
        /// Adds a task.It does not modify the this task's properties.
        /// </summary>
        /// <param name="label">A name of new added task</param>
        /// <returns>the identifier of the created task</returns>
        ITaskComIncoming AddNextTask(string label);
        
        /// <summary>
        /// Gets the task children by the specified index for the task.It does not modify task's properties.
        /// </summary>
        /// <param name="i">Task index</param>
        /// <returns>A task if it exists. Otherwise - null.</returns>
        ITaskComIncoming GetChildTask(int i);

        /// <summary>
        /// Updates the task's properties
        /// </summary>
        /// <param name="bgColor">The string of the background color property</param>
        /// <param name="selBgColor">The string of the background color selected task property</param>
        /// <param name="textColor">The string of the text color task property</param>
        /// <param name="selTextColor">The string of the text color selected task task property</param>
        /// <param name="font">The string of the font task task property</param>
        void UpdateProperties(string bgColor, string selBgColor, string textColor, string selTextColor, string font);

        /// <summary>
        /// Gets the dependency 
        /// </summary>
        /// <param name="id">Dependency identifier</param>
        /// <returns>Dependency if it exists. Otherwise - null.</returns>
        IDependencyComIncoming GetDependency(int id);
    }
}
