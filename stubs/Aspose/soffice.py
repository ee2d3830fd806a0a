# Helper of the Aspose.Words and Aspose.Slides stand-in: opens a file in a headless LibreOffice of its own,
# prints its pages (slides for a presentation), and stores it with a filter where one is given.
# Usage: python3 soffice.py SOURCE PASSWORD [TARGET FILTER]; exit code 1 where the file cannot be opened.
import os, shutil, signal, subprocess, sys, tempfile, time
import uno
from com.sun.star.beans import PropertyValue


def props(**values):
    return tuple(PropertyValue(Name=name, Value=value) for name, value in values.items())


def main(source, password, target=None, filter_name=None):
    profile = tempfile.mkdtemp(prefix="soffice-")
    pipe = os.path.basename(profile)
    office = subprocess.Popen(["soffice", "--headless", "--invisible", "--norestore", "--nologo",
                               "-env:UserInstallation=" + uno.systemPathToFileUrl(profile),
                               "--accept=pipe,name=%s;urp;" % pipe],
                              stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL, start_new_session=True)
    try:
        resolver = uno.getComponentContext().ServiceManager.createInstance("com.sun.star.bridge.UnoUrlResolver")
        for _ in range(600):
            try:
                context = resolver.resolve("uno:pipe,name=%s;urp;StarOffice.ComponentContext" % pipe)
                break
            except Exception:
                if office.poll() is not None:
                    raise
                time.sleep(0.1)
        desktop = context.ServiceManager.createInstanceWithContext("com.sun.star.frame.Desktop", context)
        options = dict(Hidden=True, Password=password) if password else dict(Hidden=True)
        document = desktop.loadComponentFromURL(uno.systemPathToFileUrl(os.path.abspath(source)), "_blank", 0, props(**options))
        if document is None:
            sys.exit("cannot open " + source)
        if document.supportsService("com.sun.star.presentation.PresentationDocument"):
            print(document.getDrawPages().getCount())
        else:
            print(document.getCurrentController().PageCount)
        if target:
            document.storeToURL(uno.systemPathToFileUrl(os.path.abspath(target)), props(FilterName=filter_name, Overwrite=True))
        document.close(True)
        desktop.terminate()
        office.wait(30)
    finally:
        if office.poll() is None:
            os.killpg(office.pid, signal.SIGKILL)
            office.wait()
        shutil.rmtree(profile, ignore_errors=True)


if __name__ == "__main__":
    main(*sys.argv[1:])
