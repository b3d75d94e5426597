/*
 * Declares an empty record struct, a value type with no data whose instances all compare equal.
 */
using AvaloniaEdit.Utils;
using Lunacy.Logging;
using NewElrevo.Export;
using Lunacy.Mvvm;
using IoC = Lunacy.Base.IoC;

namespace NewElrevo.ViewModels;

public record struct IconsAssetOpenIconsPage;
