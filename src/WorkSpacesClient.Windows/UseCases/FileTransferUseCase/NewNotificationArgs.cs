/*
 * Event-argument type that carries no data beyond EventArgs itself.
 */
using System;

namespace WorkSpacesClient.Windows.UseCases.FileTransferUseCase;

public class NewNotificationArgs : EventArgs
{
}
