/*
 * Delegate signature that produces a ScreenViewModel from a screen Type and an optional argument
 * array.
 */
using System;

namespace ZaldeTro.Cartridge.Navigation;

public delegate ScreenViewModel ScreenFactory(Type screen, object[]? arguments);
