/*
 * Delegate signature for handlers that receive a sender and CollectionChangeEventArgs.
 */
namespace BRIRENEX.WebPlanner;

public delegate void CollectionChangeEventHandler(object sender, CollectionChangeEventArgs e);
