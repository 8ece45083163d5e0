# Builds the launcher and its stand-ins into out/ (see README.md).
all: out/Launcher.exe out/bin/aFensavikClient.exe out/libuser32.so out/servidor.pem

out/Launcher.exe: src/launcher.cs
	mkdir -p $(@D)
	mcs -out:$@ $<

out/bin/aFensavikClient.exe: stubs/cliente.cs
	mkdir -p $(@D)
	mcs -r:System.Windows.Forms.dll -out:$@ $<

out/libuser32.so: stubs/user32.c
	mkdir -p $(@D)
	gcc -shared -fPIC -o $@ $< -lX11 -lXRes

out/servidor.pem:
	mkdir -p $(@D)
	openssl req -x509 -newkey rsa -nodes -subj /CN=server.example -keyout $@ -out $@

test: all
	xvfb-run -a bash tests/pruebas.sh

.PHONY: all test
