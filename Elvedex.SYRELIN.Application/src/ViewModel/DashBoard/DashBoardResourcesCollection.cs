using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// Ресурсы одного состояния загрузки (все, перегруженные, недогруженные, свободные). Состояние
    /// передаётся при переходе к представлению загрузки ресурсов.
    /// </summary>
    public class DashBoardResourcesCollection : List<Resource>
    {
        public DashBoardResourcesCollection(ResourceLoadingState resourceLoadingState)
        {
            ResourceLoadingState = resourceLoadingState;
        }

        public DashBoardResourcesCollection(IEnumerable<Resource> resources, ResourceLoadingState resourceLoadingState)
            : base(resources)
        {
            ResourceLoadingState = resourceLoadingState;
        }

        public ResourceLoadingState ResourceLoadingState { get; }
    }
}
