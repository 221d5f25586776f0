// Stand-in for the host program's slide containers: one container a capture group, whose
// slide material a host or a test sets, and the count of cap locations. Not the host's code.
using CommonTypesParms;

namespace Container
{
    public class container
    {
        public materialType MaterialType = materialType.Normal;
    }

    public class ContainerList
    {
        public container[] containers = { new container(), new container(), new container(), new container() };
        public int TotalCapLocations = 4;

        public container GetLCMContainer(int group)
        {
            if(group < 0 || group >= containers.Length)
                return null;
            return containers[group];
        }

        public int GetTotalCapLocations()
        {
            return TotalCapLocations;
        }
    }
}
