/* Stand-in for advapi32.dll's SetServiceStatus under Mono's mono-service, which has no
 * Windows service control manager to report to: it accepts the status and reports success.
 * Built by src/jalroTix.csproj with gcc into libadvapi32.so; App.config's dllmap points at it. */
int SetServiceStatus(void *handle, void *serviceStatus)
{
	(void)handle;
	(void)serviceStatus;
	return 1;
}
