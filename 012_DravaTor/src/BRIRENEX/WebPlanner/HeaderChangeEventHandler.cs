/*
 * Delegate for header change notifications; it carries only plain EventArgs and no extra data.
 */
using System;

namespace BRIRENEX.WebPlanner;

public delegate void HeaderChangeEventHandler(object sender, EventArgs e);
