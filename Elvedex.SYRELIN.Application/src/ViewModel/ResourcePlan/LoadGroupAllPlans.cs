/*
 * Builds the load tree for a resource group, recursing into it. Each child that is itself a group
 * becomes a nested instance, and each leaf with working days becomes a per-resource plan list.
 * Instances come only from the async CreateAsync factory, which runs InitializeAsync before
 * returning the object. Children are loaded one after another, not in parallel. Days and Name are
 * read straight from the wrapped group view model.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Common.Collections;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class LoadGroupAllPlans
    {
        private readonly ResourceViewModel _groupResourceModel;

        private LoadGroupAllPlans(ResourceViewModel groupResourceModel)
        {
            _groupResourceModel = groupResourceModel;
        }

        private async Task InitializeAsync()
        {
            LoadResourceAllPlans = new List<object>();

            var loadResourceAllPlanList = new List<object>();

            foreach (var resource in _groupResourceModel.ResourceViewModels)
            {
                if (resource.HasChild)
                {
                    var group = await CreateAsync(resource);

                    // Nested groups with no entries are dropped, so a branch whose leaves all lack
                    // days leaves no empty node in the tree.
                    if (group.LoadResourceAllPlans.Count != 0)
                    {
                        loadResourceAllPlanList.Add(group);
                    }
                }
                else
                {
                    // Leaves without any days are skipped. A leaf that has days but no matching
                    // plans still gets an entry, with an empty plan list.
                    if (resource.Days.Count == 0)
                    {
                        continue;
                    }

                    // Fully qualified because inside this class the simple name
                    // LoadResourceAllPlans refers to the property, not the class.
                    var plan = await global::Elvedex.SYRELIN.Application.ViewModel.ResourcePlan.LoadResourceAllPlans.CreateAsync(resource);
                    loadResourceAllPlanList.Add(plan);
                }
            }

            LoadResourceAllPlans = loadResourceAllPlanList;
        }

        public static async Task<LoadGroupAllPlans> CreateAsync(ResourceViewModel groupResourceModel)
        {
            var newInstance = new LoadGroupAllPlans(groupResourceModel);
            await newInstance.InitializeAsync();
            return newInstance;
        }

        public List<object> LoadResourceAllPlans { get; set; }

        public ObservableDictionary<DateTime, WorkDay> Days => _groupResourceModel.Days;

        public string Name => _groupResourceModel.Resource.Name;
    }
}
