/*
 * Installs a Windows performance counter category built from PerformanceCounterDefinition objects
 * and hands out readers and writers for its counters. Installing first deletes any category of the
 * same name, then maps each definition's type to a System.Diagnostics counter type. Average and
 * NumberOfItems both become NumberOfItems32, and ItemsPerSecond becomes RateOfCountsPerSecond32.
 * Readers and writers require the category and counter to exist, and writers also check that the
 * installed type matches the requested one, so a category must be installed before its counters
 * are requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Seagull.Performance.SystemCounters
{
    public static class SystemPerformanceManager
    {
        public static void InstallPerformanceCategory(string categoryName, List<PerformanceCounterDefinition> counterDefinitionList, PerformanceCategoryInstanceType instanceType)
        {
            if (String.IsNullOrEmpty(categoryName))
            {
                throw new ArgumentException("Category name must not be empty or null.");
            }
            // An existing category is deleted so the new definitions replace its counters
            // entirely; counters not in the list are gone afterwards.
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                PerformanceCounterCategory.Delete(categoryName);
            }
            if (!PerformanceCounterCategory.Exists(categoryName))
            {
                CounterCreationDataCollection newCounterDataCollection = new CounterCreationDataCollection();

                foreach (var counter in counterDefinitionList)
                {
                    // Validation throws for a null definition or an empty name or help text; since
                    // Create runs only after the loop, a failure leaves the old category deleted
                    // and no new one in place.
                    ValidatePerformanceCounterDefinition(counter);
                    CounterCreationData newPerformCounterData = new CounterCreationData();
                    // Average is stored as a plain item count because the averaging writer
                    // computes the mean in-process and writes it as the raw value; an unlisted
                    // type keeps CounterCreationData's default counter type.
                    switch (counter.Type)
                    {
                        case PerformanceCounterType.NumberOfItems:
                            newPerformCounterData.CounterType = System.Diagnostics.PerformanceCounterType.NumberOfItems32;
                            break;
                        case PerformanceCounterType.ItemsPerSecond:
                            newPerformCounterData.CounterType = System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32;
                            break;
                        case PerformanceCounterType.Average:
                            newPerformCounterData.CounterType = System.Diagnostics.PerformanceCounterType.NumberOfItems32;
                            break;
                        default:
                            break;
                    }
                    newPerformCounterData.CounterName = counter.CounterName;
                    newPerformCounterData.CounterHelp = counter.CounterHelp;
                    newCounterDataCollection.Add(newPerformCounterData);
                }
                // Any instance type other than SingleInstance creates a multi-instance category.
                if (instanceType == PerformanceCategoryInstanceType.SingleInstance)
                {
                    PerformanceCounterCategory.Create(categoryName, "", PerformanceCounterCategoryType.SingleInstance, newCounterDataCollection);
                }
                else
                {
                    PerformanceCounterCategory.Create(categoryName, "", PerformanceCounterCategoryType.MultiInstance, newCounterDataCollection);
                }
            }
        }

        public static PerformanceCounterReader GetPerformanceCounterReader(string category, PerformanceCounterDefinition counterDefinition, string instance)
        {
            if (!PerformanceCounterCategory.Exists(category))
            {
                throw new PerformanceException(String.Format("Category {0} does not exist.  It must be installed first before you are able to use it.", category));
            }
            // CounterExists checks the name only; the counter type is compared later, and only
            // when a writer is requested.
            if (!PerformanceCounterCategory.CounterExists(counterDefinition.CounterName, category))
            {
                throw new PerformanceException(String.Format("Counter {0} does not exist in cagetory {1}. You must define the counter in the category before you can use the counter", counterDefinition.CounterName, category));
            }
            PerformanceCounterReader counterReader = null;

            // Opened read-only, so the reader cannot change the value other processes see.
            PerformanceCounter counter = CreatePerformanceCounter(category, counterDefinition.CounterName, instance, false, true);
            counterReader = new PerformanceCounterReader(counter);

            return counterReader;
        }

        public static PerformanceCounterWriter GetPerformanceCounterWriter(string category, PerformanceCounterDefinition counterDefinition, string instance)
        {
            if (!PerformanceCounterCategory.Exists(category))
            {
                throw new PerformanceException(String.Format("Category {0} does not exist.  It must be installed first before you are able to use it.", category));
            }
            if (!PerformanceCounterCategory.CounterExists(counterDefinition.CounterName, category))
            {
                throw new PerformanceException(String.Format("Counter {0} does not exist in cagetory {1}. You must define the counter in the category before you can use the counter", counterDefinition.CounterName, category));
            }
            PerformanceCounterWriter counterWriter = null;
            PerformanceCounter counter;


            // Each known type opens a writable counter and compares its installed type with the
            // one InstallPerformanceCategory assigns, throwing PerformanceException on mismatch;
            // an unknown type falls through and returns null.
            switch (counterDefinition.Type)
            {
                case PerformanceCounterType.Average:
                    counter = CreatePerformanceCounter(category, counterDefinition.CounterName, instance, false, false);
                    if (counter.CounterType != System.Diagnostics.PerformanceCounterType.NumberOfItems32)
                    {
                        throw new PerformanceException(String.Format("Counter type does not match requested type of {0}.", counterDefinition.Type.ToString()));
                    }
                    // Every writer's constructor sets the counter's raw value to 0, so obtaining a
                    // writer resets the value readers see for that counter instance.
                    counterWriter = new AveragePerformanceCounterWriter(counter, counterDefinition);
                    break;
                case PerformanceCounterType.ItemsPerSecond:
                    counter = CreatePerformanceCounter(category, counterDefinition.CounterName, instance, false, false);
                    if (counter.CounterType != System.Diagnostics.PerformanceCounterType.RateOfCountsPerSecond32)
                    {
                        throw new PerformanceException(String.Format("Counter type does not match requested type of {0}.", counterDefinition.Type.ToString()));
                    }
                    counterWriter = new PerformanceCounterWriter(counter, counterDefinition);

                    break;
                case PerformanceCounterType.NumberOfItems:
                    counter = CreatePerformanceCounter(category, counterDefinition.CounterName, instance, false, false);
                    if (counter.CounterType != System.Diagnostics.PerformanceCounterType.NumberOfItems32)
                    {
                        throw new PerformanceException(String.Format("Counter type does not match requested type of {0}.", counterDefinition.Type.ToString()));
                    }
                    counterWriter = new PerformanceCounterWriter(counter, counterDefinition);
                    break;
                default:
                    break;
            }
            return counterWriter;
        }


        #region Private Members
        /// <summary>
        /// Help text is required here, so a definition built with the name-only constructor fails.
        /// </summary>
        private static void ValidatePerformanceCounterDefinition(PerformanceCounterDefinition def)
        {
            if (def == null)
            {
                throw new PerformanceException("Performance definitions may not be null");
            }
            if (String.IsNullOrEmpty(def.CounterName))
            {
                throw new PerformanceException("Performance definition name may not be empty or null.");
            }
            if (String.IsNullOrEmpty(def.CounterHelp))
            {
                throw new PerformanceException(
                    String.Format("The performance counter {0} must have a non-empty Help string", def.CounterName));
            }
        }

        /// <summary>
        /// The setters only store settings; binding to the category happens on first use, such as
        /// the CounterType read in GetPerformanceCounterWriter, so errors raised then are not
        /// wrapped by this catch.
        /// </summary>
        private static PerformanceCounter CreatePerformanceCounter(string category, string name, string instance, bool baseCounter, bool readOnly)
        {
            try
            {
                PerformanceCounter newCounter = new PerformanceCounter();
                newCounter.CategoryName = category;
                if (baseCounter)
                {
                    newCounter.CounterName = name + " base";
                }
                else
                {
                    newCounter.CounterName = name;
                }
                // A null or empty instance leaves InstanceName unset, which addresses the counter
                // of a single-instance category.
                if (!String.IsNullOrEmpty(instance))
                {
                    newCounter.InstanceName = instance;
                }
                // "." is the local machine.
                newCounter.MachineName = ".";
                newCounter.ReadOnly = readOnly;

                return newCounter;
            }
            catch (Exception e)
            {
                // Wraps any setter failure in PerformanceException, keeping the original as the
                // inner exception.
                throw new PerformanceException(e.Message, e);
            }
        }
        #endregion
    }
}
