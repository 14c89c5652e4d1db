// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel), which Mono does not
// have: the activity tree that a state-machine workflow is written in. Not the real engine.
using System.Collections.Generic;

namespace System.Workflow.ComponentModel
{
    public class Activity
    {
        private string _Name;

        public Activity()
        {
        }

        public Activity(string name)
        {
            _Name = name;
        }

        public string Name
        {
            get { return _Name; }
        }
    }

    public class CompositeActivity : Activity
    {
        private List<Activity> _Activities = new List<Activity>();

        public CompositeActivity()
        {
        }

        public CompositeActivity(string name) : base(name)
        {
        }

        public IList<Activity> Activities
        {
            get { return _Activities; }
        }
    }
}
