using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// A pool of up to Size copies of Template (floating texts), made under this object when
    /// first needed. PopInstance returns null while all of them are in use.
    /// </summary>
    public class TextPool : MonoBehaviour
    {
        public GameObject Template;
        public int Size = 10;

        private readonly List<GameObject> instances = new List<GameObject>();
        private readonly List<GameObject> freeInstances = new List<GameObject>();

        public GameObject PopInstance()
        {
            if (this.freeInstances.Count == 0)
            {
                if (this.instances.Count >= this.Size)
                {
                    return null;
                }
                var instance = Instantiate(this.Template, this.transform);
                this.instances.Add(instance);
                this.freeInstances.Add(instance);
            }
            var result = this.freeInstances[this.freeInstances.Count - 1];
            this.freeInstances.RemoveAt(this.freeInstances.Count - 1);
            result.SetActive(true);
            return result;
        }

        public void PushInstance(GameObject instance)
        {
            instance.SetActive(false);
            this.freeInstances.Add(instance);
        }

        public int GetActiveInstancesCount()
        {
            return this.instances.Count - this.freeInstances.Count;
        }
    }
}
