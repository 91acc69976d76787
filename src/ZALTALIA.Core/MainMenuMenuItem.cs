using System;

namespace ZALTALIA.Core
{
    public class MainMenuMenuItem
    {
        public MainMenuMenuItem()
        {
            TargetType = typeof(Schedule);
        }
        public int Id { get; set; }
        public string Title { get; set; }

        public string Icon { get; set; }

        public Type TargetType { get; set; }
    }
}
